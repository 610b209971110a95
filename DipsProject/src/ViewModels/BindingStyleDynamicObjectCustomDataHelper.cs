/*
 * Translates custom column descriptors to and from member names that dynamic bindings can use, and
 * reads or writes one row's custom data through those names. A descriptor's name is UTF-8 encoded
 * and written as hex digits with no separators, followed by a dash and a short data type code.
 * FromString reverses this by splitting at the last dash. TryGetMember and TrySetMember parse the
 * name first and then pass the descriptor and row to the column model, so a malformed name throws
 * before any data is touched.
 */
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsProject.DataDescriptors;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;
using System.Text;

namespace DipsProject.ViewModels;

public static class BindingStyleDynamicObjectCustomDataHelper
{
    /// <summary>
    /// Each code maps one-to-one to an eDataType value, and StringifyDataType and
    /// DataTypeFromString must stay in sync, since a code listed in only one of them makes round
    /// trips throw.
    /// </summary>
    private const string TextStringCode = "t";
    private const string UnitlessNumericStringCode = "u";
    private const string RatioStringCode = "r";
    private const string LengthStringCode = "l";
    private const string AreaStringCode = "ar";
    private const string VolumeStringCode = "v";
    private const string ForceStringCode = "f";
    private const string PressureStringCode = "p";
    private const string AngleStringCode = "an";
    private const string StringStringCode = "s";
    private const string IntegerStringCode = "i";
    private const string DoubleStringCode = "d";
    /// <summary>
    /// Any enum value not listed throws InvalidOperationException, so a new data type needs a code
    /// here and a matching case in DataTypeFromString.
    /// </summary>
    public static string StringifyDataType(eDataType dt) => dt switch
    {
        eDataType.Text => TextStringCode,
        eDataType.UnitlessNumeric => UnitlessNumericStringCode,
        eDataType.Ratio => RatioStringCode,
        eDataType.Length => LengthStringCode,
        eDataType.Area => AreaStringCode,
        eDataType.Volume => VolumeStringCode,
        eDataType.Force => ForceStringCode,
        eDataType.Pressure => PressureStringCode,
        eDataType.Angle => AngleStringCode,
        eDataType.String => StringStringCode,
        eDataType.Integer => IntegerStringCode,
        eDataType.Double => DoubleStringCode,
        _ => throw new InvalidOperationException(),
    };
    public static eDataType DataTypeFromString(string s) => s switch
    {
        TextStringCode => eDataType.Text,
        UnitlessNumericStringCode => eDataType.UnitlessNumeric,
        RatioStringCode => eDataType.Ratio,
        LengthStringCode => eDataType.Length,
        AreaStringCode => eDataType.Area,
        VolumeStringCode => eDataType.Volume,
        ForceStringCode => eDataType.Force,
        PressureStringCode => eDataType.Pressure,
        AngleStringCode => eDataType.Angle,
        StringStringCode => eDataType.String,
        IntegerStringCode => eDataType.Integer,
        DoubleStringCode => eDataType.Double,
        _ => throw new InvalidOperationException(),
    };

    /// <summary>
    /// Example: the name "AB" becomes bytes 41 42, BitConverter gives "41-42", removing dashes
    /// gives "4142", and a Length descriptor yields "4142-l". Stripping the dashes leaves only hex
    /// digits, so the one remaining dash is the separator FromString looks for.
    /// </summary>
    public static string GetMemberNameForDescriptor(DataDescriptor dd)
        => $"{BitConverter.ToString((Encoding.UTF8.GetBytes(dd.DataName.DataName))).Replace("-", "")}-{StringifyDataType(dd.DataType)}";

    public static DataDescriptor FromString(string s)
    {
        // Find the last dash, which separates the hex-encoded name from the 1-2 char data type code
        // We use LastIndexOf because hex strings shouldn't contain dashes, but this makes it more robust
        var lastDashIndex = s.LastIndexOf("-");
        // Rejects a name with no dash and a name ending in a dash; an empty hex part before the
        // dash passes and decodes to an empty column name.
        if (lastDashIndex < 0 || lastDashIndex + 1 >= s.Length)
        {
            throw new ArgumentException($"Invalid member name format: '{s}'. Expected format: 'HexEncodedColumnName-DataTypeCode'. The column name may contain special characters that were not properly encoded, or the binding system may have truncated it.", nameof(s));
        }

        var hexEncodedPart = s[..lastDashIndex];
        var dataTypeStringPart = s[(lastDashIndex + 1)..];

        if (string.IsNullOrEmpty(dataTypeStringPart))
        {
            throw new ArgumentException($"Invalid member name format: '{s}'. Data type code is missing after the dash.", nameof(s));
        }

        var nameInBytes = ConvertHexStringToBytes(hexEncodedPart);
        // An unknown type code throws InvalidOperationException from DataTypeFromString rather
        // than ArgumentException.
        return new DataDescriptor(new DataIdentifier(Encoding.UTF8.GetString(nameInBytes)), DataTypeFromString(dataTypeStringPart));
    }

    /// <summary>
    /// Reads two characters per byte in base 16, so upper and lower case digits are both accepted;
    /// "4142" gives bytes 0x41 and 0x42.
    /// </summary>
    private static byte[] ConvertHexStringToBytes(string hex)
    {
        // Empty input yields an empty array rather than an error.
        if (string.IsNullOrEmpty(hex))
        {
            return Array.Empty<byte>();
        }

        // An odd count of digits cannot be split into whole byte pairs.
        if (hex.Length % 2 != 0)
        {
            throw new ArgumentException($"Invalid hex string: '{hex}'. Hex string must have even length.", nameof(hex));
        }

        var bytes = new byte[hex.Length / 2];
        for (int i = 0; i < hex.Length; i += 2)
        {
            try
            {
                bytes[i / 2] = System.Convert.ToByte(hex.Substring(i, 2), 16);
            }
            catch (FormatException ex)
            {
                // The reported position is the index of the pair's first digit within the hex
                // part, not within the full member name.
                throw new ArgumentException($"Invalid hex string: '{hex}'. Contains invalid hex characters at position {i}.", nameof(hex), ex);
            }
        }
        return bytes;
    }

    /// <summary>
    /// Attempts to get a member value from binary dictionary using binding-style lookup.
    /// </summary>
    public static bool TryGetMember(string memberName, CustomColumnModel ccm, CustomRowRawData rowData, out object? result)
    {
        // Parse errors from FromString surface as exceptions; they are not turned into a false
        // return.
        var descriptor = BindingStyleDynamicObjectCustomDataHelper.FromString(memberName);
        // The formatter out value is discarded; only the raw value is handed back to the binding.
        result = ccm.GetRawData(descriptor, rowData, out var formatter).GetValueOrDefault(null);
        return true;
    }

    /// <summary>
    /// Attempts to set a member value in binary dictionary using binding-style lookup.
    /// </summary>
    public static bool TrySetMember(string memberName, CustomColumnModel ccm, CustomRowRawData rowData, object? value)
    {
        var descriptor = BindingStyleDynamicObjectCustomDataHelper.FromString(memberName);
        // Null clears the cell instead of storing text; any other value is stored as its
        // ToString() text.
        if (value == null)
        {
            ccm.ClearData(descriptor, rowData);
        }
        else
        {
            ccm.SetData(descriptor, rowData, value.ToString()!);
        }
        return true; // Always allow setting, even if it creates new data
    }
}
