/*
 * Places element index at row index / gridWidth, shifted up by scrollOffset, and column index %
 * gridWidth. For example, with gridWidth 4 and scrollOffset 1, index 9 lands at row 1, column 1.
 */
using UnityEngine;

/// <summary>
/// A scroller laid out in rows of gridWidth; it scrolls one row at a time.
/// </summary>
public class GridScroller : QualeniaBaseScroller
{
    public int gridWidth = 4;
    public Vector3 rowSpacing = new Vector3(0f, -1f, 0f);
    public int visibleRows;

    public override TransformLocalStruct GetLoc(int index)
    {
        int row = index / gridWidth - scrollOffset;
        int col = index % gridWidth;
        return new TransformLocalStruct(spacing * col + rowSpacing * row, Quaternion.identity, Vector3.one);
    }

    public override bool IsInView(int index, bool fully)
    {
        // Zero or fewer visible rows means no window: everything counts as in view and MaxScroll
        // is 0.
        if (visibleRows <= 0) return true;
        int row = index / gridWidth;
        return row >= scrollOffset && row < scrollOffset + visibleRows;
    }

    protected override int MaxScroll
    {
        get
        {
            if (visibleRows <= 0) return 0;
            // Ceiling division: 9 elements in rows of 4 make 3 rows, so with 2 visible rows the
            // scroll stops at 1.
            int rows = (elements.Count + gridWidth - 1) / gridWidth;
            return Mathf.Max(0, rows - visibleRows);
        }
    }
}
