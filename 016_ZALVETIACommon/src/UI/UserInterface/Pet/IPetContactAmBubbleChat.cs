/*
 * Extends IPetBubbleChat with a ContactAmClicked event.
 */
using System;

namespace ZALVETIA.Common.UI.UserInterface.Pet
{
	public interface IPetContactAmBubbleChat : IPetBubbleChat
	{
		event Action ContactAmClicked;
	}
}
