/*
 * Describes a property as a list of metadata plus a typed DataProvider that reads and writes its
 * value under a default context. StandardProvider keeps the value in a field and raises
 * PropertyChanged on every set, even when the value is unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Runtime.CompilerServices;

namespace LORRAVIA.PropertyDefinitions
{
    public abstract class MetaData
    {
        public string whateeverID;
    }

    public class DescriptionMeta : MetaData
    {
        public string name;
    }

    public class UseBlockModelParamMeta : MetaData
    {
        public bool useBlockModelParam;
    }

    public class BlockModelParamExistsMeta : MetaData
    {
        public Func<bool, bool> blockModelParamExists;
        public bool disabled;
        public string disabledTooltip;
    }

    public class DynamicProperty
    {
        public List<MetaData> metaData { get; set; }
    }

    public class DynamicProperty<T> : DynamicProperty
    {
        public DataProvider<T> data { get; set; }

        /// <summary>
        /// Replaces the provider wholesale without raising any event, so listeners on the old
        /// provider hear nothing from the new one.
        /// </summary>
        public void UpdatedProvider(DataProvider<T> NnewProvider)
        {
            data = NnewProvider;
        }

    }

    public abstract class DataProvider<T>
    {
        public abstract T GetUnderDefaultContext();

        public virtual void SetUnderDefaultContext(T val)
        {
            // Do nothing by default. Child classes must decide how to handle.
        }

   }

    public class StandardProvider<T> : DataProvider<T>, INotifyPropertyChanged
    {
        private T _value;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises with the fixed name Value, whether reached directly or through
        /// SetUnderDefaultContext.
        /// </summary>
        public T Value { get { return _value; } set { _value = value; RaisePropertyChanged(nameof(Value)); } }

        public override T GetUnderDefaultContext() { return _value; }

        public override void SetUnderDefaultContext(T val)
        {
            Value = val;
        }
    }
}
