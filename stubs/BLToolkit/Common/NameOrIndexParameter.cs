// Stand-in for BLToolkit (not served by any registry): a member named by its name, written from its callers.
namespace BLToolkit.Common
{
	public struct NameOrIndexParameter
	{
		public NameOrIndexParameter(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public override string ToString()
		{
			return Name;
		}

		public static implicit operator NameOrIndexParameter(string name)
		{
			return new NameOrIndexParameter(name);
		}
	}
}
