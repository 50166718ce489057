// A save service that keeps its values itself, so PlayerSaveManager writes no save files for it.
public interface IPersistentSave {
    void Save();
}
