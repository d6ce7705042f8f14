/// <summary>
/// Lifecycle states of a gesture recognizer, from Possible through Began to recognized or ended.
/// </summary>
public enum TKGestureRecognizerState 
{
	Possible,
	Began,
	FailedOrEnded,
	RecognizedAndStillRecognizing,
	Recognized,
}
