// A story played outside the story packs, from the title menu; NotPlaying while none is.
public enum SpecialStory {
    NotPlaying,
    Credits,
    Ad
}
