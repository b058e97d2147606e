/*
 * Soomla store definition listing five LifetimeVG goods, each sold through the market with a
 * product id and price. It has no currencies, currency packs or categories, and its version is 0.
 */
using Soomla.Store;

[System.Reflection.ObfuscationAttribute (Exclude=true)]
public class PurchasePackAssets : IStoreAssets{
/// <summary>
/// Item ids inside the store. The first string of each PurchaseWithMarket below is the separate
/// market product id.
/// </summary>
public const string SONGS_PACK1_ID="songsPack1";
public const string SONGS_PACK2_ID="songsPack2";
public const string SONGS_PACK3_ID="songsPack3";
public const string SONGS_ALL_PACKS_ID="songsAllPack";
public const string GAME_BUBBLES_ID="gameBubble";

public static VirtualGood SONGS_PACK1=new LifetimeVG("Pack 1","Pack 1...",SONGS_PACK1_ID,new PurchaseWithMarket("songs_pack1", 0.99));
public static VirtualGood SONGS_PACK2=new LifetimeVG("Pack 2","Pack 2...!",SONGS_PACK2_ID,new PurchaseWithMarket("songs_pack2", 0.99));
public static VirtualGood SONGS_PACK3=new LifetimeVG("Pack 3","Pack 3...!",SONGS_PACK3_ID,new PurchaseWithMarket("songs_pack3", 0.99));
public static VirtualGood SONGS_ALL_PACKS=new LifetimeVG("All packs","All packs...",SONGS_ALL_PACKS_ID,new PurchaseWithMarket("songs_all_packs", 1.99));
public static VirtualGood GAME_BUBBLES=new LifetimeVG("Game bubbles","Game bubbles...",GAME_BUBBLES_ID,new PurchaseWithMarket("bubble_game", 0.99));

/// <summary>
/// Returns a new array on each call, holding the same static goods.
/// </summary>
public VirtualGood[] GetGoods(){ return new[]{SONGS_PACK1,SONGS_PACK2,SONGS_PACK3,SONGS_ALL_PACKS,GAME_BUBBLES};}
public VirtualCurrency[] GetCurrencies(){return new VirtualCurrency[]{};}
public VirtualCurrencyPack[] GetCurrencyPacks(){return new VirtualCurrencyPack[]{};}
public VirtualCategory[] GetCategories(){ return new VirtualCategory[]{};}
public int GetVersion(){return 0;}
}
