/*
 * Declares billboard render orientations and whether a scroller selection is its first or last
 * element.
 */
using UnityEngine;

public enum RenderBillBoardType {
	Normal,Horizontal,Vertical
}

public enum ScrollerElementSelection {
	first,last
}
