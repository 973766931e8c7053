/// <summary>
/// Something a FlexEventTrigger hands its pointer events to (see IFlexClick, IFlexDrag, IFlexPointer).
/// </summary>
public interface IFlexHandler
{
}
