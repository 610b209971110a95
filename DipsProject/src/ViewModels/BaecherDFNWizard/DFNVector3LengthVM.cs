using CommunityToolkit.Mvvm.Messaging;
using EngineeringUnits;
using EngineeringUnits.Units;
using DipsProject.Validators;
using System.Linq;

namespace DipsProject.ViewModels.BaecherDFNWizard
{
    /// <summary>
    /// Three length fields that store values in the project's display unit while callers read and
    /// write in meters through the XMeters, YMeters and ZMeters helpers.
    /// </summary>
    public class DFNVector3LengthVM : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        public LengthValueVM X { get; }
        public LengthValueVM Y { get; }
        public LengthValueVM Z { get; }

        /// <summary>
        /// Holds the project's default length unit, used to convert the child values to and from meters.
        /// </summary>
        private LengthUnit _dipsLengthUnit;

        public DFNVector3LengthVM(LengthUnit dipsLengthUnit, double xMeters = 0, double yMeters = 0, double zMeters = 0)
        {
            _dipsLengthUnit = dipsLengthUnit;

            // Initial values are given in meters; every component also gets a greater-than-zero
            // check on top of the usual length validation.
            X = new LengthValueVM(label: "X", length: new(xMeters, LengthUnit.Meter), dipsLengthUnit: dipsLengthUnit,
                validator: LengthGreaterThanZeroValidator.Instance);
            Y = new LengthValueVM(label: "Y", length: new(yMeters, LengthUnit.Meter), dipsLengthUnit: dipsLengthUnit,
                validator: LengthGreaterThanZeroValidator.Instance);
            Z = new LengthValueVM(label: "Z", length: new(zMeters, LengthUnit.Meter), dipsLengthUnit: dipsLengthUnit,
                validator: LengthGreaterThanZeroValidator.Instance);

            // The handler is static and receives the recipient as r, so the lambda captures
            // nothing and the weak registration does not keep this object alive.
            WeakReferenceMessenger.Default.Register<UnitsChangedMessage>(this, static (r, m) =>
            {
                if (r is not DFNVector3LengthVM self)
                    return;

                // Only the unit used for conversion is swapped; the stored child values are not
                // rescaled, so the meter value read back changes with the new unit.
                self._dipsLengthUnit = m.pdu.length;
            });
        }

        // Helper to convert back/forth using your existing Length type (assumes base is meters)
        public double XMeters
        {
            // For example, a value of 1000 stored with millimetres as the unit reads back as 1
            // meter.
            get => new Length(X.Value, _dipsLengthUnit).As(LengthUnit.Meter);
            set => X.Value = new Length(value, LengthUnit.Meter).As(_dipsLengthUnit);
        }

        // Helper to convert back/forth using your existing Length type (assumes base is meters)
        public double YMeters
        {
            get => new Length(Y.Value, _dipsLengthUnit).As(LengthUnit.Meter);
            set => Y.Value = new Length(value, LengthUnit.Meter).As(_dipsLengthUnit);
        }

        // Helper to convert back/forth using your existing Length type (assumes base is meters)
        public double ZMeters
        {
            get => new Length(Z.Value, _dipsLengthUnit).As(LengthUnit.Meter);
            set => Z.Value = new Length(value, LengthUnit.Meter).As(_dipsLengthUnit);
        }
    }
}
