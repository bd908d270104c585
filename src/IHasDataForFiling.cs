namespace Syvetix.EFP
{
	/// <summary>
	/// Interface that describes an object that is used to determine if the information 
	/// in this object needs to be filed with the state.
	/// </summary>
	public interface IHasDataForFiling
	{
		/// <summary>
		/// Property that determines if an object has data for filing with the state
		/// </summary>
		bool HasDataForFiling { get; }
	}
}
