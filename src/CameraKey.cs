// A camera preset along a travel path, at fraction t of the path; t < 0 until it is resolved from loc.
public struct CameraKey {
    public float t;
    public string loc;
    public NewGlobeCameraParams camparams;
}
