/*
 * Spin editor that sets its MinValue and MaxValue from FluentValidation rules for the property its
 * value is bound to. When it loads, and whenever the data context changes to an
 * IGetRulesForMember, it finds the binding's resolved source property name and collects the
 * validators of every rule for that property. It then narrows a range using the inclusive-between,
 * greater-or-equal and less-or-equal validators. A bound that no validator sets stays null, and
 * with no binding or no rules both limits are cleared.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation;
using System;
using System.Linq;
using System.Windows.Data;
using LORRAVIA.CommonCode.Validation;
using System.Windows;
using System.Collections.Generic;
using FluentValidation.Validators;


namespace LORRAVIA.CommonCode_WPF
{
    public class RangeFindingSpinEdit : SpinEdit
    {
        protected override void OnLoadedInternal()
        {
            base.OnLoadedInternal();
            InvalidValueBehavior = InvalidValueBehavior.AllowLeaveEditor;

            if (DataContext is IGetRulesForMember igrfm)
            {
                UpdateValidationRules(igrfm);
            }

            // Later data context changes re-derive the limits. A new context that is not
            // IGetRulesForMember leaves the current limits unchanged.
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is IGetRulesForMember igrfm)
            {
                UpdateValidationRules(igrfm);
            }
        }

        private void UpdateValidationRules(IGetRulesForMember igrfm)
        {
            // Tries the EditValue, Text and Value bindings in that order and uses the first one
            // found.
            BindingExpression bindingExpression = GetBindingExpression(SpinEdit.EditValueProperty);

            if (bindingExpression == null)
            {
                bindingExpression = GetBindingExpression(TextProperty);
            }
            if (bindingExpression == null)
            {
                bindingExpression = GetBindingExpression(ValueProperty);
            }

            // With no binding or no resolved source property name, this falls through to clearing
            // both limits.
            if (!string.IsNullOrEmpty(bindingExpression?.ResolvedSourcePropertyName))
            {
                List<FluentValidation.IValidationRule> rulesForProperty =
                    igrfm.GetRulesForProperty(bindingExpression.ResolvedSourcePropertyName).ToList();

                if (rulesForProperty.Any())
                {
                    decimal? minimum = null;
                    decimal? maximum = null;

                    var validators = rulesForProperty.SelectMany(x => x.Components).Select(x => x.Validator);

                    GetMinMaxFromValidators(validators, out minimum, out maximum);

                    // Set the dependency properties
                    MinValue = minimum;
                    MaxValue = maximum;

                    // Returns early, so the clearing below runs only when no rules apply.
                    return;
                }
            }

            MinValue = null;
            MaxValue = null;
        }

        /// <summary>
        /// Starts at the decimal extremes and keeps the tightest bounds, meaning the largest lower
        /// limit and the smallest upper limit. For example, InclusiveBetween(0, 100) plus
        /// GreaterThanOrEqual(10) gives min 10 and max 100.
        /// </summary>
        private void GetMinMaxFromValidators(IEnumerable<IPropertyValidator> vals, out decimal? min,
            out decimal? max)
        {
            min = decimal.MinValue;
            max = decimal.MaxValue;
            foreach (IPropertyValidator item in vals)
            {
                if (item is IInclusiveBetweenValidator ibv)
                {
                    // Convert.ToDecimal throws if a compared value cannot be converted to decimal.
                    decimal from = Convert.ToDecimal(ibv.From);
                    min = from > min ? from : min;
                    decimal to = Convert.ToDecimal(ibv.To);
                    max = to < max ? to : max;
                }
                else if (item is IGreaterThanOrEqualValidator gtv)
                {
                    decimal g = Convert.ToDecimal(gtv.ValueToCompare);
                    min = g > min ? g : min;
                }
                else if (item is ILessThanOrEqualValidator ltv)
                {
                    decimal l = Convert.ToDecimal(ltv.ValueToCompare);
                    max = l < max ? l : max;
                }
            }

            // A bound still at its extreme means no validator set it, so it becomes null (no
            // limit). A validator whose value is exactly decimal.MinValue or decimal.MaxValue is
            // treated the same way.
            if (min == decimal.MinValue)
            {
                min = null;
            }

            if (max == decimal.MaxValue)
            {
                max = null;
            }
        }

    }
}
