/// <summary>
/// After Linear, each curve family has three members in the order In, Out, InOut.
/// </summary>
public enum EaseType
{   
    Linear,      // Linear
    QuadIn,      // Quadratic Easing - Starts slowly and then increases
    QuadOut,     // End slowly
    QuadInOut,   // Start & End slowly.
    CubeIn,      // Cubic Easing - Starts slowly and then increases
    CubeOut,     // End slowly
    CubeInOut,   // Start & End slowly.
    BackIn,      // Back Easing - Starts slowly and then increases
    BackOut,     // End slowly
    BackInOut,   // Start & End slowly.
    ExpoIn,      // Expo Easing - Starts slowly and then increases
    ExpoOut,     // End slowly
    ExpoInOut,   // Start & End slowly.
    SineIn,      // Sine Easing - Starts slowly and then increases
    SineOut,     // End slowly
    SineInOut,   // Start & End slowly.
    ElasticIn,    // elastic Easing - Starts slowly and then increases
    ElasticOut,   // End slowly
    ElasticInOut  // Start & End slowly.
}
