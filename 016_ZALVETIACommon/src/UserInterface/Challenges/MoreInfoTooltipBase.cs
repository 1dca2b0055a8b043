/*
 * Mission tooltip that listens on the event aggregator for show and close events. It registers in
 * its constructor and unregisters in Dispose. Both handlers ignore events unless the group has set
 * IsActive to true. A show event hides any previous tooltip, moves this node to the position in
 * the event, fills in the name, description and icon, and calls the subclass Show with the
 * completion flag.
 */
using ZALVETIA.Common.Model.Challenges.Event;
using Slots.Common;
using Slots.Common.API.Model.Challenges;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Challenges
{
	public abstract class MoreInfoTooltipBase : UiControl, IListener<ChallengeMoreInfoTooltipShowEvent>, IListener<ChallengeMoreInfoTooltipCloseEvent>
	{
		protected IEventAggregator EventAggregator { get; }

		protected ChallengeType Type { get; set; }

		public bool IsActive
		{
			set { _isActive = value; }
		}

		/// <summary>
		/// Starts false, so every event is ignored until IsActive is set.
		/// </summary>
		private bool _isActive;

		protected MoreInfoTooltipBase(AbstractNode rootNode, IEventAggregator eventAggregator) : base(rootNode)
		{
			EventAggregator = eventAggregator;
			EventAggregator.AddListener(this);
		}

		protected abstract ContainerNode BadgePlaceholder { get; }

		protected abstract BitmapTextNode Name { get; }
		
		protected abstract MultilineBitmapTextNode Description { get; }
		
		public void PostInitialize(ChallengeType type)
		{
			Type = type;
		}

		public void Handle(ChallengeMoreInfoTooltipCloseEvent message)
		{
			if (!_isActive)
			{
				return;
			}
			
			Hide();
		}

		public void Handle(ChallengeMoreInfoTooltipShowEvent message)
		{
			if (!_isActive)
			{
				return;
			}

			TryToHidePrevious();
			// The position comes from the sending mission item, which bases it on the tile's size
			// and column.
			_sceneObject.TransformModel.Position = message.Position;
			InitTooltipInfo(message.Name, message.Description, message.Icon);
			Show(message.IsCompleted);
		}

		private void InitTooltipInfo(string name, string description, SpriteNode icon)
		{
			Name.TextRenderer.Text = name;
			Description.TextRenderer.Text = description;
			// The icon may be null when the mission tile had no loaded sprite.
			CommonNodeExtensions.SetSingleChild(BadgePlaceholder, icon);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				EventAggregator.RemoveListener(this);
				BadgePlaceholder.RemoveAllChildren();
			}
			
			base.Dispose(disposing);
		}
		
		protected abstract void Show(bool isCompleted);

		protected abstract void Hide();

		protected abstract void TryToHidePrevious();
	}
}
