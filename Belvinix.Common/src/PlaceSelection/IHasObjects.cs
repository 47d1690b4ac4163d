using System.Collections.Generic;

namespace Belvinix.Common.PlaceSelection
{
	/// <summary>
	/// Defines the <see cref="IHasObjects{TObj}" />
	/// </summary>
	/// <typeparam name="TObj">.</typeparam>
	public interface IHasObjects<TObj> where TObj : SchemeObject
	{
		/// <summary>
		/// Gets or sets the Objects
		/// </summary>
		List<TObj> Objects { get; set; }
	}
}
