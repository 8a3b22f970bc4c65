/// <summary>
/// What BezierSpline_Vehicle does at the end of the curve: stop, start over, or go back and forth.
/// </summary>
public enum BezierVechileMode
{
	Once,
	Loop,
	PingPong
}
