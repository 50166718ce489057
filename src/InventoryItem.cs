// An item the story offers for packing (`>>> inventory item`).
[System.Serializable]
public class InventoryItem {
    public string id;
    public string name;
    public string categoryId;
    public string onAcquired;
    public int price;
    public int size;
    public int timeRequired;
    public bool required;
    public bool extraDescription;
    public bool inactive;
}
