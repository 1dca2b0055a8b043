using System;
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Infra;

namespace ZALVETIA.Common.Scene.SceneObjects
{
    /// <summary>
    /// A vertical reel of text rows in a scroll area: one row an item of its content, as many showing as the content
    /// tells; the row at the reel's middle is the selected one.
    /// </summary>
    public class ReelScrollNode : ScrollAreaNode
    {
        private readonly AbstractScrollItemsContent _content;
        private float _rowHeight;

        public ReelScrollNode(Game game, AbstractScrollItemsContent content) : base(game, Size.Empty)
        {
            _content = content;
        }

        public int SelectedIndex => _rowHeight <= 0
            ? _content.StartIndex
            : Math.Clamp((int)Math.Round(ContentOffset.Y / _rowHeight), 0, _content.Items.Count - 1);

        public string SelectedName => _content.Items[SelectedIndex];

        /// <summary>
        /// Sizes the reel, makes a row for each item, the first and last able to reach the middle, and shows the
        /// content's start item there.
        /// </summary>
        public async Task InitializeReelScroll(Func<Task<TextScrollNode>> itemFactory, Size size)
        {
            _rowHeight = (float)size.Height / _content.MaxVisibleCount;
            var padding = _content.MaxVisibleCount / 2 * _rowHeight;
            BoundingRect = new Rectangle(size);
            ViewportSize = size;
            ContentSize = new Size(size.Width, (int)(2 * padding + _content.Items.Count * _rowHeight));
            for (var i = 0; i < _content.Items.Count; i++)
            {
                var row = await itemFactory();
                row.Text = _content.Items[i];
                row.TransformModel.Position = new Vector2D(0, padding + i * _rowHeight);
                AddContent(row);
            }
            ContentOffset = new Vector2D(0, _content.StartIndex * _rowHeight);
        }

        /// <summary>
        /// Scrolls the item of the index to the middle.
        /// </summary>
        public void ScrollTo(int index)
        {
            ScrollTo(new Vector2D(0, index * _rowHeight));
        }
    }
}
