/*
 * Lets a scroll list item take a click handler, show its data and report its id.
 */
using System;

namespace Assets.Scripts.Helpers
{
    public interface IScrollItem<DataType>
    {
        void SetClickListener(Action OnClick);
        void UpdateView(DataType data);
        string ItemId();
    }
}
