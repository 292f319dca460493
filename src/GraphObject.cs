/*
 * A Node2D base for items laid along a horizontal timeline. Each item spans from a before-offset
 * to an after-offset that is before plus duration. Chaining each item to the previous one makes
 * spans follow on. _Ready takes the parent as the GraphController, whose zoom and offset turn
 * these offsets into screen X. Mouse helpers detect button presses and releases through shared
 * flags.
 */
using Godot;

public partial class GraphObject : Node2D
{
    protected GraphController graphController;
    public GraphObject _previousGraphObject;
    public Marker _representedMarker;
    private float _XOffsetBefore;
    private float _XOffsetAfter;
    private float _duration;
    protected bool _clickedOn;
    protected bool _wasMouseClicked;

    public GraphObject()
    {
        _XOffsetBefore = 0;
        _XOffsetAfter = 0;
    }
    public GraphObject(float duration)
    {
        _XOffsetBefore = 0;
        _duration = duration;
        _XOffsetAfter = _duration;
    }
    /// <summary>
    /// previousGraphObject must not be null; for example, a previous item ending at 4 with duration
    /// 2 gives a span from 4 to 6.
    /// </summary>
    public GraphObject(float duration, GraphObject previousGraphObject)
    {
        _previousGraphObject = previousGraphObject;
        _XOffsetBefore = _previousGraphObject.GetXOffsetAfter();
        _duration = duration;
        _XOffsetAfter = _XOffsetBefore + _duration;
    }
    
    
    public override void _Ready()
    {
        graphController = (GraphController)GetParent();
    }

    public float GetXOffsetBefore()
    {
        return _XOffsetBefore;
    }
    public float GetXOffsetAfter()
    {
        return _XOffsetAfter;
    }
    public void SetXOffsetAfter(float newOffset)
    {
        _XOffsetAfter = newOffset;
    }

    public float GetXCoordinates()
    {
        // Uses the before-offset: offset 4, zoom X 10 and controller offset X 20 give 60.
        return _XOffsetBefore * graphController.ZoomFactor.X + graphController.Offset.X;
    }
    protected bool MouseOver()
    {
        // Only the horizontal distance counts, within 4.5 pixels of Position.X; the mouse Y is
        // ignored.
        return Mathf.Abs(GetViewport().GetMousePosition().X - Position.X) < 4.5;
    }
    protected bool ClickedOn()
    {
        bool currentLeftClickStatus = Input.IsMouseButtonPressed(MouseButton.Left);
        // Only change ClickedOn when the Left Click Status changes
        if(_wasMouseClicked != currentLeftClickStatus)
        {
            // Holding the button keeps the result even if the cursor leaves, and a press away from
            // the item stays false until the next release.
            _clickedOn = MouseOver() && currentLeftClickStatus;
        }
        _wasMouseClicked = currentLeftClickStatus;
        return _clickedOn;
    }
    protected bool RightClicked()
    {
        // Uses the same _wasMouseClicked and _clickedOn fields as ClickedOn.
        bool currentRightClickStatus = Input.IsMouseButtonPressed(MouseButton.Right);
        // Only change ClickedOn when the Right Click Status changes
        if(_wasMouseClicked != currentRightClickStatus)
        {
            _clickedOn = MouseOver() && currentRightClickStatus;
        }
        _wasMouseClicked = currentRightClickStatus;
        return _clickedOn;
    }
}
