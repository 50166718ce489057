// The store a desktop build is sold through; its name is handed to ink and to PribeNexServices.
public enum StorePlatform {
    Steam,
    GOG,
    MacAppStore
}
