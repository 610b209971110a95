/*
 * Named operation with a shared Idle instance. Idle checks compare against that instance, so a
 * separate Operation named "Idle" does not count as idle.
 */
using System.Security.AccessControl;

namespace LORRAVIA.CommonCode
{
    public class Operation : IOperation
    {
        public string operationDescription { get; } = string.Empty;

        public Operation(string description)
        {
            operationDescription = description;
        }

        public static readonly Operation Idle = new Operation("Idle");
    }
}
