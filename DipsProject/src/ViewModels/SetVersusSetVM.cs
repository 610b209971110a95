namespace DipsProject.ViewModels;

public partial struct SetVersusSetVM
{
	/// <summary>
	/// Two pairs are equal when they hold the same two sets, in either order.
	/// </summary>
	public bool Equals(SetVersusSetVM other) => SetPair.Equals(other.SetPair);
}
