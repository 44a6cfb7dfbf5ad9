/*
 * Event data for DirtyEventHandler, telling whether there are unsaved changes. Dirty and NotDirty
 * are shared instances that cannot change, because the setter is private.
 */
using System;

namespace BRASATEC.Application
{
	public class DirtyEventArgs : EventArgs
	{
		public static readonly DirtyEventArgs Dirty = new DirtyEventArgs(true);
		public static readonly DirtyEventArgs NotDirty = new DirtyEventArgs(false);

		public bool IsDirty { get; private set; }

		public DirtyEventArgs(bool bIsDirty)
		{
			IsDirty = bIsDirty;
		}
	}
}
