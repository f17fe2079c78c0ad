/*
 * Watches the layout size of a table's body and asks its Table to refresh later when the width
 * changes. Init must supply the table and RectTransform before any dimension change, since the
 * handler reads both.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LORMETRO.Widgets.Table
{
    public class BodyRect : UIBehaviour
    {
        private Table _table;
        public Table table
        {
            get { return _table; }
        }

        private RectTransform _rt;
        public RectTransform rt
        {
            get { return _rt; }
        }

        public void Init(Table t, RectTransform rt)
        {
            _table = t;
            _rt = rt;
        }

        public bool isMeasured = false;
        public float lastWidth = 0f;

        protected override void OnRectTransformDimensionsChange()
        {
            // The first event always passes. After that, only a width change passes, so
            // height-only resizes do not mark the table dirty.
            if (!isMeasured || lastWidth != rt.rect.width)
            {
                lastWidth = rt.rect.width;

                base.OnRectTransformDimensionsChange();

                table.DirtyLater();
            }

            // This is set after the check, so the first event is never skipped.
            isMeasured = true;
        }
    }

}
