// The two parts of a save that Main.LoadGame reads at different times; none while not loading.
public enum LoadingPhase {
    none,
    main,
    gamestate
}
