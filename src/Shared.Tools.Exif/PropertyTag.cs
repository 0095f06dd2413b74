using System;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;

namespace Shared.Tools.Exif {

	/// <summary>
	/// Encapsulates PropertyItem to provide convenience methods
	/// and properties.
	/// </summary>
	internal class PropertyTag {

		/// <summary>
		/// We need this to convert ASCII bytes to string.
		/// </summary>
		static private ASCIIEncoding _encoding = new ASCIIEncoding();

		private PropertyItem _prop;

		/// <summary>
		/// Our constructor
		/// </summary>
		/// <param name="aPropertyItem">Encapsulated PropertyItem</param>
		public PropertyTag(PropertyItem aPropertyItem) {
			_prop = aPropertyItem;
		}

		/// <summary>
		/// Get the type of the internal tag.
		/// </summary>
		public PropertyTagType Type { get { return (PropertyTagType) _prop.Type; } }

		/// <summary>
		///  Get the id of the internal tag
		/// </summary>
		public PropertyTagId Id { get { return (PropertyTagId) _prop.Id; } }

		/// <summary>
		/// Gets the name associated with the property
		/// tag.
		/// </summary>
		public string TagName {
			get {
				return getNameFromId(Id);
			}
		}

		/// <summary>
		/// Get's the value as an object.
		/// Based on the value of Type.
		/// </summary>
		public object Value {
			get { return getValue(_prop); }
		}

		/// <summary>
		/// Converts a PropertyItem to an object.
		/// </summary>
		/// <param name="aPropertyItem"></param>
		/// <returns></returns>
		static public object getValue(PropertyItem aPropertyItem) {
			if (aPropertyItem == null) {
				return null;
			}

			UInt16[] shortValues;
			UInt32[] longValues;
			System.Int32[] signedLongValues;
			Fraction[] rationalValues;
			Fraction[] srationalValues;
			UInt32 num = 1;
			UInt32 denum = 1;
			Int32 snum = 1;
			Int32 sdenum = 1;

			PropertyTagType type = ((PropertyTagType) aPropertyItem.Type);
			switch (type) {
				case PropertyTagType.Byte:
					// return the first byte
					if (aPropertyItem.Value.Length == 1) {
						return aPropertyItem.Value[0];
					}
					// if there are multiple bytes return the whole array
					return aPropertyItem.Value;
				case PropertyTagType.ASCII:
					//Remove null termination as problem with null characters causing issue for functions referencing value.
					return _encoding.GetString(aPropertyItem.Value, 0, aPropertyItem.Len - 1);
				case PropertyTagType.Short:
					// Array of UInt16 values
					shortValues = new UInt16[aPropertyItem.Len / 2];
					for (int index = 0; index < shortValues.Length; index++) {
						shortValues[index] = BitConverter.ToUInt16(aPropertyItem.Value, index * 2);
					}
					// if there's just one we simply return it
					if (shortValues.Length == 1) {
						return shortValues[0];
					}
					// otherwise return the whole array
					return shortValues;
				case PropertyTagType.Long:
					// Array of UInt32 values
					longValues = new UInt32[aPropertyItem.Len / 4];
					for (int index = 0; index < longValues.Length; index++) {
						longValues[index] = BitConverter.ToUInt32(aPropertyItem.Value, index * 4);
					}
					// if there's just one we simply return it
					if (longValues.Length == 1) {
						return longValues[0];
					}
					// otherwise return the whole array
					return longValues;
				case PropertyTagType.Rational:
					// Array of fractions
					// Each fraction is a pair of UInt32 values
					// representing numerator and denominator
					rationalValues = new Fraction[aPropertyItem.Len / 8];
					for (int index = 0; index < rationalValues.Length; index++) {
						num = BitConverter.ToUInt32(aPropertyItem.Value, index * 8);
						denum = BitConverter.ToUInt32(aPropertyItem.Value, index * 8 + 4);
						rationalValues[index] = new Fraction(num, denum);
						if (rationalValues[index] == null) {
							MessageBox.Show("Null");
						}
					}
					// if there's just one return it
					if (rationalValues.Length == 1) {
						return rationalValues[0];
					}
					// otherwise return the whole array
					return rationalValues;

				case PropertyTagType.Undefined:
					// single byte or array of bytes
					if (aPropertyItem.Value.Length == 1) {
						return aPropertyItem.Value[0];
					}
					return aPropertyItem.Value;
				case PropertyTagType.SLONG:
					//Array of Int32
					signedLongValues = new System.Int32[aPropertyItem.Len / 4];
					for (int index = 0; index < signedLongValues.Length; index++) {
						signedLongValues[index] = BitConverter.ToInt32(aPropertyItem.Value, index * 4);
					}
					//If there's only one we return it, otherwise return the whole array
					if (signedLongValues.Length == 1) {
						return signedLongValues[0];
					}
					return signedLongValues;
					
				case PropertyTagType.SRational:
					// Array of fractions
					// Each fraction is a pair of Int32 values
					// representing numerator and denominator
					srationalValues = new Fraction[aPropertyItem.Len / 8];
					for (int index = 0; index < srationalValues.Length; index++) {
						snum = BitConverter.ToInt32(aPropertyItem.Value, index * 8);
						sdenum = BitConverter.ToInt32(aPropertyItem.Value, index * 8 + 4);
						srationalValues[index] = new Fraction(snum, sdenum);
					}
					//If there's only one return it, otherwise return the whole array
					if (srationalValues.Length == 1) {
						return srationalValues[0];
					}
					return srationalValues;
				// Any unrecognised type is returned as raw bytes, so callers must be ready for a
				// byte or a byte[] here.
				default:
					// type unknown return as single byte or array of bytes
					if (aPropertyItem.Value.Length == 1) {
						return aPropertyItem.Value[0];
					}
					return aPropertyItem.Value;
			}
		}

		/// <summary>
		/// Returns the enum member name. An Id with no matching member comes back as its number.
		/// </summary>
		private string getNameFromId(PropertyTagId aId) {
			return aId.ToString();
		}
	}
}
