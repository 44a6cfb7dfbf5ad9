namespace BRASATEC.Application
{
	public delegate void DirtyEventHandler(object sender, DirtyEventArgs e);

	/// <summary>
	/// An object that tracks unsaved changes and tells listeners when that state changes.
	/// </summary>
	public interface ISupportDirtyEvents
	{
		event DirtyEventHandler DirtyChanged;

		bool IsDirty { get; }

		void SetDirty();

		void ClearDirty();
	}
}
