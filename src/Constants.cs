/// <summary>
/// Holds user-facing strings: external links, rich-text sprite tags for inline icons, and messages
/// for deck management, purchases, player setup and network errors. Entries containing {0} take one
/// format argument, such as a deck name.
/// </summary>
public static class Constants
{
    public const string WEBSITE_URL = "http://studio.example";
    public const string FACEBOOK_URL = "https://www.facebook.com/examplestudio/";
    public const string INSTAGRAM_URL = "https://www.instagram.com/examplestudio/";
    
    /// <summary>
    /// A rich-text sprite tag: the quoted text names a sprite asset and index 0 picks the first
    /// sprite in it.
    /// </summary>
    public const string FONT_ICON_FORWARD_ARROW = "<sprite=\"Icon - Forward Arrow@3x\" index=0>";
    public const string FONT_ICON_LOCK = "<sprite=\"Icon - Lock@3x\" index=0>";
        
    /// <summary>
    /// Used through string.Format with the deck name: the name "Party" gives "Are you sure you want
    /// to delete Party?".
    /// </summary>
    public const string DELETE_DECK = "Are you sure you want to delete {0}?";
    public const string NEW_DECK = "{0} has been created successfully.";
    public const string EDITED_DECK = "{0} has been updated successfully.";
    public const string REDEEMED_DECK = "{0} has been redeemed successfully.";
    /// <summary>
    /// The \n\n leaves one blank line between the success line and the explanation.
    /// </summary>
    public const string REDEEMED_DECK_CARDS_REMOVED = "{0} redeemed successfully.\n\nYou don't own some of the cards in this deck, so they have been removed.";
    public const string REDEEMED_DECK_NO_CARDS = "{0} was not redeemed. You do not own any of the cards in this deck.";
    
    public const string PURCHASING = "Purchasing...";
    public const string PURCHASE_SUCCESS = "Purchase success!";
    public const string PURCHASE_FAILED = "Purchase failed.";
    public const string ALREADY_PURCHASED = "Purchase restored.";
    public const string RESTORE_PURCHASE_INITIATED = "Restoring purchases...";
    public const string RESTORE_PURCHASE_SUCCESS = "Purchases restored.";
    public const string RESTORE_PURCHASE_FAILED = "Restoring purchases failed.";
        
    public const string DECK_NOT_PURCHASED = "Hold up! You don't own the {0} deck. Click here to purchase it.";
    public const string ENTER_MORE_PLAYERS = "Please enter at least 2 player's names.";
    public const string INVALID_PLAYERS = "Please ensure all player names are filled.";
    public const string DUPLICATE_PLAYERS = "Please ensure there are no duplicate player names.";
    public const string DUPLICATE_DECK_NAMES = "You already have a deck named {0}. Please enter a new name.";
    public const string DECK_EMPTY = "You cannot create an empty deck.";
    /// <summary>
    /// The 100-card limit appears only as text here, so a change to the limit also needs this
    /// string edited.
    /// </summary>
    public const string DECK_FULL = "Custom decks can have a maximum of 100 cards.";
    
    public const string NO_INTERNET = "No internet connection.";
    public const string DECK_NOT_FOUND = "Unable to find deck.";
}
