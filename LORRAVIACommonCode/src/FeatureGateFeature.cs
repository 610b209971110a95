/*
 * Represents a feature identifier as an immutable value: Define trims the id and rejects null or
 * blank input, and the private constructor sends every instance through it. Equality, hashing and
 * both operators compare the trimmed id ordinally, so two separately defined features with the
 * same id act as one dictionary key.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA.CommonCode
{
    public sealed class FeatureGateFeature : IEquatable<FeatureGateFeature>
    {
        private FeatureGateFeature(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public static FeatureGateFeature Define(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            // Trimming before the check means " a " and "a" define equal features, and "   " is
            // rejected as empty.
            var trimmed = id.Trim();
            if (trimmed.Length == 0)
            {
                throw new ArgumentException("Feature id cannot be empty or whitespace.", nameof(id));
            }

            return new FeatureGateFeature(trimmed);
        }

        public bool Equals(FeatureGateFeature? other)
        {
            if (other is null)
            {
                return false;
            }

            // The comparison is case-sensitive, so "Beta" and "beta" are different features.
            return string.Equals(Id, other.Id, StringComparison.Ordinal);
        }

        public override bool Equals(object? obj)
        {
            return obj is FeatureGateFeature other && Equals(other);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<string>.Default.GetHashCode(Id);
        }

        public override string ToString()
        {
            return Id;
        }

        public static bool operator ==(FeatureGateFeature? left, FeatureGateFeature? right)
        {
            if (left is null)
            {
                return right is null;
            }

            return left.Equals(right);
        }

        public static bool operator !=(FeatureGateFeature? left, FeatureGateFeature? right)
        {
            return !(left == right);
        }
    }
}
