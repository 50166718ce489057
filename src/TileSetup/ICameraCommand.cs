using WPM;

namespace TileSetup
{
    // One map command of a story, replayed by TileDownloader until it reports that it has finished.
    public interface ICameraCommand
    {
        void Execute(Environment environment, GlobeCamera camera, WorldMapGlobe globe);
        bool UpdateAndCheckIfFinished(float deltaTime);
    }
}
