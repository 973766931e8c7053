using UnityEngine;
using UnityEngine.EventSystems;

public enum RenderBillBoardType {
	Normal,Horizontal,Vertical
}

public enum ScrollerElementSelection {
	first,last
}
