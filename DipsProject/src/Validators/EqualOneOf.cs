/*
 * Property validator that passes only when the value is in a fixed set given at construction.
 */
using FluentValidation;
using FluentValidation.Validators;

namespace DipsProject.Validators;

public class EqualOneOf<T, K> : PropertyValidator<T, K> where K : notnull
{
    private readonly HashSet<K> oneOfThese;
    private readonly string oneOfTheseStringified;

    public EqualOneOf(params K[] oneOfThese)
    {
        // Lookup uses K's default equality. Duplicates collapse here but stay in the message text,
        // and an empty set rejects every value.
        this.oneOfThese = new(oneOfThese);
        this.oneOfTheseStringified = string.Join(",", oneOfThese);
    }

    public override bool IsValid(ValidationContext<T> context, K v) => this.oneOfThese.Contains(v);

    public override string Name => nameof(EqualOneOf<T, K>);

    protected override string GetDefaultMessageTemplate(string errorCode) =>
        $"{{PropertyName}} must equal one of {this.oneOfTheseStringified}. {{PropertyName}} was assigned a value of {{PropertyValue}}.";
}
