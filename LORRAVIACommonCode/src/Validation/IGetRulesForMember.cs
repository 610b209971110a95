/*
 * Returns the FluentValidation rules that apply to a property given by name.
 */
using System.Collections.Generic;

using FluentValidation;

namespace LORRAVIA.CommonCode.Validation;
public interface IGetRulesForMember
{
    IEnumerable<IValidationRule> GetRulesForProperty(string propertyName);
}
