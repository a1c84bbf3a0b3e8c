// Stand-in for the maker's in-memory protected value: holds the value plainly; XmlSerializer saves it as <Value>.
namespace Zenmetor.RuntimeDataProtection
{
	public class Encrypted<T>
	{
		public T Value;

		public Encrypted()
		{
		}

		public Encrypted(T value)
		{
			Value = value;
		}

		public void Set(T value)
		{
			Value = value;
		}

		public static implicit operator T(Encrypted<T> encrypted)
		{
			return encrypted == null ? default(T) : encrypted.Value;
		}

		public static implicit operator Encrypted<T>(T value)
		{
			return new Encrypted<T>(value);
		}

		public override string ToString()
		{
			return Value == null ? string.Empty : Value.ToString();
		}
	}
}
