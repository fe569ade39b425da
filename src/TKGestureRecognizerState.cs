/// <summary>
/// Recognizer lifecycle codes; one value, FailedOrEnded, covers both failure and ending.
/// </summary>
public enum TKGestureRecognizerState : int
{
	Possible = 0,
	Began = 1,
	FailedOrEnded = 2,
	RecognizedAndStillRecognizing = 3,
	Recognized = 4,
}
