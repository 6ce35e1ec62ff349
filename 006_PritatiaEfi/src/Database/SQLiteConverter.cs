/*
 * Converts values in both directions between the program's types and what SQLite stores. ToDbType
 * turns products and firmware versions into numbers through PritatiaBitConverter. It turns
 * serials, UUIDs, URIs, strings and colours into text, bools into 1 or 0 and other enums into int,
 * and passes other values through unchanged. ToPritatiaType picks its branch from the requested
 * target type and reverses these mappings. For a DBNull value it returns a type-specific default,
 * such as Unknown, Invalid, Empty, 0 or white.
 */
using Pritatia.Efi.Sdk;

using System;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace Pritatia.Efi.Database
{
  internal class SQLiteConverter : IPritatiaDbValueConverter
  {
    #region Constructors / Setup

    internal SQLiteConverter() { }

    #endregion

    #region Methods

    /// <summary>
    /// Named rather than typed, so the WPF assembly is loaded only when such a colour is mapped.
    /// </summary>
    private const string MediaColorType = "System.Windows.Media.Color";

    /// <summary>
    /// NoInlining keeps the WPF ColorConverter reference inside this one method, so callers can be
    /// compiled without that assembly being needed.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static object MediaColorFrom(string text) => System.Windows.Media.ColorConverter.ConvertFromString(text);

    public object ToDbType(object pritatiaValue)
    {
      if (pritatiaValue != null)
      {
        // Exact type comparisons are used for Uri, string, Color and bool, so derived types are
        // not matched by these branches.
        Type t = pritatiaValue.GetType();

        if (pritatiaValue is Products productType)
        {
          return PritatiaBitConverter.ToUint32(productType);
        }
        else if (pritatiaValue is FirmwareVersion fwVer)
        {
          return PritatiaBitConverter.ToDb(fwVer);
        }
        else if (pritatiaValue is SerialNumber)
        {
          return pritatiaValue.ToString();
        }
        else if (t == typeof(Uri))
        {
          return pritatiaValue.ToString();
        }
        else if (t == typeof(string))
        {
          // Quotes are doubled once, where the statement is built (FormatSqlStatementString).
          return pritatiaValue.ToString();
        }
        else if (pritatiaValue is PritatiaUUID)
        {
          return pritatiaValue.ToString();
        }
        // The chart preferences hold WPF colours; like drawing colours they are stored as #AARRGGBB.
        else if (t == typeof(Color) || t.FullName == MediaColorType)
        {
          return pritatiaValue.ToString();
        }
        else if (t == typeof(bool))
        {
          // The bool goes through its text form and back, so true becomes "True" and then 1.
          return bool.Parse(pritatiaValue.ToString()) ? 1 : 0;
        }
        else if (pritatiaValue is Enum enumValue)
        {
          // Convert.ToInt32 throws OverflowException when an enum's value does not fit in an int.
          return Convert.ToInt32(enumValue);
        }
        else if (pritatiaValue is ulong)
        {
          // Types with no branch here, such as int, double or DateTimeOffset, fall through to the
          // final return unchanged, and so does null.
          throw new Exception("Sqlite doesn't support ulong");
        }
      }

      return pritatiaValue;
    }

    public object ToPritatiaType(Type targetType, object dbValue)
    {
      if (dbValue == null)
      {
        return null;
      }

      Type dbType = dbValue.GetType();
      // A DBNull is not a CLR null, so it passes the check above and is handled separately by each
      // branch below through isNull.
      bool isNull = Convert.IsDBNull(dbValue);

      // An exact match returns the stored object as is, for example a long read for a long target.
      if (dbType == targetType)
      {
        return dbValue;
      }

      // DB value may come from the DB as a string and be NULL
      Type nt = Nullable.GetUnderlyingType(targetType);

      // For a Nullable<T> target, DBNull becomes null; otherwise the target is unwrapped, so an
      // int? target with the value 5L takes the int branch. A string target gets null for DBNull
      // and otherwise keeps string as its target type.
      if (nt != null || targetType == typeof(string))
      {
        if (isNull)
        {
          return null;
        }

        targetType = nt ?? targetType;
      }

      if (targetType == typeof(Products))
      {
        if (isNull)
        {
          // A product that is missing, or is stored as anything other than int or long, defaults
          // to Orion500.
          return Products.Orion500;
        }
        else if (dbValue is int)
        {
          return PritatiaBitConverter.ToProduct(Convert.ToInt32(dbValue));
        }
        else if (dbValue is long)
        {
          return PritatiaBitConverter.ToProduct(Convert.ToInt64(dbValue));
        }
        else
        {
          return Products.Orion500;
        }
      }
      else if (targetType == typeof(Parameters))
      {
        return isNull ? Parameters.Unknown : PritatiaBitConverter.ToParameter(Convert.ToUInt32(dbValue));
      }
      else if (targetType == typeof(ScalarUnits))
      {
        return isNull ? ScalarUnits.Unknown : PritatiaBitConverter.ToUnit(Convert.ToInt32(dbValue));
      }
      else if (targetType == typeof(ScalarTypes))
      {
        return isNull ? ScalarTypes.Unknown : PritatiaBitConverter.ToUnitType(Convert.ToInt32(dbValue));
      }
      else if (targetType == typeof(Sdk.Channels))
      {
        return isNull ? Sdk.Channels.Unknown : ChannelBitConverter.ToChannel(Convert.ToUInt32(dbValue));
      }
      else if (targetType == typeof(FirmwareVersion))
      {
        return isNull ? FirmwareVersion.Invalid : PritatiaBitConverter.FromDb(Convert.ToUInt32(dbValue));
      }
      else if (targetType == typeof(PritatiaUUID))
      {
        if (isNull)
        {
          return PritatiaUUID.Empty;
        }

        if (PritatiaUUID.TryParse(dbValue.ToString(), out PritatiaUUID result))
        {
          return result;
        }
        else
        {
          return PritatiaUUID.Empty;
        }
      }
      else if (targetType == typeof(ushort))
      {
        return isNull ? (ushort)0 : Convert.ToUInt16(dbValue);
      }
      else if (targetType == typeof(uint))
      {
        return isNull ? 0u : Convert.ToUInt32(dbValue);
      }
      else if (targetType == typeof(int))
      {
        return isNull ? 0 : Convert.ToInt32(dbValue);
      }
      else if (targetType == typeof(long))
      {
        return isNull ? 0L : Convert.ToInt64(dbValue);
      }
      else if (targetType == typeof(SerialNumber))
      {
        if (isNull)
        {
          return SerialNumber.Invalid;
        }

        // A non-string value, such as a number, yields null from the as cast and so maps to
        // SerialNumber.Invalid.
        if (string.IsNullOrEmpty(dbValue as string))
        {
          return SerialNumber.Invalid;
        }

        return SerialNumber.Parse(dbValue.ToString());
      }
      else if (targetType == typeof(bool))
      {
        // Any non-zero integer counts as true (2 gives true), while DBNull gives false.
        return !isNull && (Convert.ToInt32(dbValue) != 0);
      }
      else if (targetType == typeof(Color))
      {
        // A missing drawing colour becomes opaque white.
        return ColorTranslator.FromHtml(isNull ? "#FFFFFFFF" : dbValue.ToString());
      }
      else if (targetType.FullName == MediaColorType)
      {
        return isNull ? null : MediaColorFrom(dbValue.ToString());
      }
      else if (targetType == typeof(PritatiaHash))
      {
        return isNull ? new PritatiaHash() : new PritatiaHash(dbValue.ToString());
      }
      else if (targetType.IsEnum)
      {
        // The stored value is first converted to the enum's underlying type; a long 3 for a
        // byte-backed enum becomes (byte)3 before ToObject.
        Type baseEnumType = Enum.GetUnderlyingType(targetType);

        if (isNull == false)
        {
          object result = Convert.ChangeType(dbValue, baseEnumType);

          return Enum.ToObject(targetType, result);
        }
        else
        {
          // A DBNull gives 0 for a [Flags] enum; any other enum leaves the chain and the DBNull
          // itself is returned below.
          if (targetType.GetCustomAttribute<FlagsAttribute>() != null)
          {
            return Enum.ToObject(targetType, 0);
          }
        }
      }
      else if (targetType == typeof(Uri))
      {
        Uri uri = null;

        // An absolute URI is tried first; a string that fails is then built as RelativeOrAbsolute,
        // and a non-string value yields null.
        if (!Uri.TryCreate(dbValue as string, UriKind.Absolute, out uri))
        {
          if (dbValue is string uriString)
          {
            uri = new Uri(uriString, UriKind.RelativeOrAbsolute);
          }
        }

        return uri;
      }
      else if (targetType == typeof(DateTimeOffset))
      {
        // The raw value, including a DBNull, is handed to Time.When unchanged.
        return Time.When(dbValue);
      }

      // Any target type with no branch gets the value exactly as it was read from the database.
      return dbValue;
    }


    #endregion
  }
}
