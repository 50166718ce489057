// A heading the packing panel lists items under (`>>> inventory category`).
[System.Serializable]
public class InventoryCategory {
    public string id;
    public string name;
}
