// Tells map indicators whether the strip of additional map choices is showing.
public delegate bool AdditionalMapChoicesVisibleCheck();
