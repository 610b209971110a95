/*
 * Holds one temporary entity, which is null until first set; each set replaces the previous one.
 */
namespace LORRAVIA.CommonCode
{
    public class TempEntityTracker : ITempEntityTracker
    {
        private object? _activeTempEntity;
        public object? ActiveTempEntity => _activeTempEntity;
        public void SetActiveTempEntity(object entity)
        {
            _activeTempEntity = entity;
        }
    }
}
