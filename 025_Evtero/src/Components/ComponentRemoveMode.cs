namespace Evtero.Components
{
	/// <summary>
	/// What happens to a component when it is removed.
	/// </summary>
	public enum ComponentRemoveMode
	{
		Remove,

		Deinitialize,

		Dispose,

		// The names the state machine and the scroll view caches use: taken out as it is.
		Immediate = Remove,
		RemoveCache = Remove,
		// A scroll item's view given back to the binding's cache: taken out, kept alive.
		Release = Remove,
		// The names some machines use for a holder's children taken out in the components' loop: taken out as it is.
		INCOMPONENTS_LOOPMODE = Remove,
		INCOMPONENTS_WITH_EXECUTOR_MODE = Remove,
		// Taken out of its parent, kept alive for another one.
		RemoveFromParent = Remove,
		// A layout element's content replaced for good.
		Destroy = Dispose,
		// The names the extension helpers (045) use: taken out only; taken out and disposed; taken
		// out with its subtree deinitialized (RemoveChild's usual mode).
		NoDisposeNoUnload = Remove,
		DisposeAndRemoveFromParent = Dispose,
		DestroyOrRecycle = Dispose,
		WithChildren = Deinitialize,
		// The names the reels and mini-game helpers use: taken out and disposed; taken out only.
		RemoveAndDispose = Dispose,
		DisposeRemove = Dispose,
		RemoveFromUpdate = Remove,
		// The names the lobby's challenges use: a machine icon's parts released; a badge holder's
		// children taken out with their subtrees deinitialized.
		ClearMaterial = Dispose,
		NextFrame = Deinitialize,
		// The challenge center's tab buttons, taken out as they are to be laid in again.
		DisableMonoInitialize = Remove,
		// The names the slot core uses: a big video's scene detached to be loaded again; a fade
		// scene taken out as it is (the two are combined there).
		Detach_ButDoNotDestroy = Remove,
		LeaveChildren = Remove,
		ClearIdx = Remove,
		// The name the mini games' plug-ins use: a scene taken out of its parent, disposed (or not) by the caller.
		Detach = Remove,
		// Machine 94's free spins' dancer taken out of its scene to be put in a higher holder: taken out as it is.
		WithoutState = Remove,
		// The older mini games' names: a scene taken out whose caller disposes it (SelfOnly, Pop,
		// Layered); taken out and disposed with its subtree (DisposeRecursively, FROM_PARENT_AND_DISPOSE,
		// DestroyLater: a picked item's container gone for good).
		SelfOnly = Remove,
		Pop = Remove,
		Layered = Remove,
		DisposeRecursively = Dispose,
		FROM_PARENT_AND_DISPOSE = Dispose,
		DestroyLater = Dispose,
		// The name machine 68 uses: a finished animation, whose holder lets it go, taken out and disposed.
		Deffered = Dispose,
		// The names machine 67 uses: an icon's blur marker taken out quietly, its glow particle taken out to be laid
		// under the footer's win holder (both kept alive); its intro's fade node taken out and disposed.
		Silent = Remove,
		Delayed = Remove,
		Disposable = Dispose,
		// The names machine 86 uses: its scatter taken out to be laid under the footer's win holder (kept alive), then
		// taken out of it and disposed.
		RemoveOnly = Remove,
		RemoveAndDestroy = Dispose,
		// Machine 1's mini game's previous round's scene, taken out and disposed.
		DetachAndDispose = Dispose,
		// The older video slots' names: a scene (18's free spins' scene, 19's clouds and full-screen video, 21's free
		// spins' intro video) taken out for good and disposed.
		Unload = Dispose,
		DisposeOnRemove = Dispose,
		Forever = Dispose,
		// The older video slots' names: 41's scatter placeholder deleted for good (disposed); 48's videos, sticky wilds and
		// goblin taken out, their caller disposing them.
		DELETE = Dispose,
		DontDisposeImmediately = Remove,
		// 35's free spins' background taken out of its placeholder, then disposed by the caller.
		JustRemove = Remove,
		// Machine 212's sticky overlay icons taken out of their holder as the re-spins end (the holder drawn anew).
		SetDirty = Remove
	}
}
