// Converts between the height of the map in view and the globe camera distance.
public interface ICameraDistanceCalculator {
    float GetDistance(float frustumHeight);
    float GetLatitudesInViewport(float distance);
}
