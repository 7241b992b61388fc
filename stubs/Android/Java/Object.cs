// Stand-in for Java.Lang.Object (Mono.Android): the base of Java-backed types; here a plain .NET object.
using System;

namespace Java.Lang
{
	public partial class Object : IDisposable
	{
		/// <summary>
		/// The handle is always zero, since no Java peer object stands behind these objects.
		/// </summary>
		public IntPtr Handle => IntPtr.Zero;

		/// <summary>
		/// This does nothing here, unlike Mono.Android, where Dispose releases the object's
		/// reference to its Java peer.
		/// </summary>
		public virtual void Dispose()
		{
		}

		public static implicit operator Object(string value) => value == null ? null : new String(value);
		public static implicit operator Object(int value) => new Boxed(value);
		public static implicit operator Object(long value) => new Boxed(value);
		public static implicit operator Object(bool value) => new Boxed(value);
		public static implicit operator Object(double value) => new Boxed(value);
		public static explicit operator string(Object value) => value?.ToString();
		public static explicit operator int(Object value) => Convert.ToInt32(((Boxed)value).Value);
		public static explicit operator long(Object value) => Convert.ToInt64(((Boxed)value).Value);
		public static explicit operator bool(Object value) => (bool)((Boxed)value).Value;

		internal sealed class Boxed : Object, IConvertible
		{
			private static readonly IFormatProvider Inv = System.Globalization.CultureInfo.InvariantCulture;
			public readonly object Value;
			public Boxed(object value) => Value = value;
			public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
			public override bool Equals(object obj) => obj is Boxed b && Equals(Value, b.Value);
			public override int GetHashCode() => Value.GetHashCode();
			public TypeCode GetTypeCode() => Convert.GetTypeCode(Value);
			public bool ToBoolean(IFormatProvider p) => Convert.ToBoolean(Value, p ?? Inv);
			public byte ToByte(IFormatProvider p) => Convert.ToByte(Value, p ?? Inv);
			public char ToChar(IFormatProvider p) => Convert.ToChar(Value, p ?? Inv);
			public DateTime ToDateTime(IFormatProvider p) => Convert.ToDateTime(Value, p ?? Inv);
			public decimal ToDecimal(IFormatProvider p) => Convert.ToDecimal(Value, p ?? Inv);
			public double ToDouble(IFormatProvider p) => Convert.ToDouble(Value, p ?? Inv);
			public short ToInt16(IFormatProvider p) => Convert.ToInt16(Value, p ?? Inv);
			public int ToInt32(IFormatProvider p) => Convert.ToInt32(Value, p ?? Inv);
			public long ToInt64(IFormatProvider p) => Convert.ToInt64(Value, p ?? Inv);
			public sbyte ToSByte(IFormatProvider p) => Convert.ToSByte(Value, p ?? Inv);
			public float ToSingle(IFormatProvider p) => Convert.ToSingle(Value, p ?? Inv);
			public string ToString(IFormatProvider p) => Convert.ToString(Value, p ?? Inv);
			public object ToType(Type t, IFormatProvider p) => Convert.ChangeType(Value, t, p ?? Inv);
			public ushort ToUInt16(IFormatProvider p) => Convert.ToUInt16(Value, p ?? Inv);
			public uint ToUInt32(IFormatProvider p) => Convert.ToUInt32(Value, p ?? Inv);
			public ulong ToUInt64(IFormatProvider p) => Convert.ToUInt64(Value, p ?? Inv);
		}
	}
}
