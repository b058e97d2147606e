// Stand-in for the Soomla Store billing library. It answers unpaid: every balance is 0 unless a test's own
// call gives an item (StoreInventory.GiveItem), and a market purchase always ends cancelled.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Soomla.Store
{
    public interface IStoreAssets
    {
        int GetVersion();
        VirtualCurrency[] GetCurrencies();
        VirtualGood[] GetGoods();
        VirtualCurrencyPack[] GetCurrencyPacks();
        VirtualCategory[] GetCategories();
    }

    public abstract class PurchaseType { }

    public class PurchaseWithMarket : PurchaseType
    {
        public string ProductId;
        public double Price;
        public PurchaseWithMarket(string productId, double price) { ProductId = productId; Price = price; }
    }

    public abstract class VirtualItem
    {
        public string Name;
        public string Description;
        public string ItemId;
        protected VirtualItem(string name, string description, string itemId) { Name = name; Description = description; ItemId = itemId; }
    }

    public abstract class PurchasableVirtualItem : VirtualItem
    {
        public PurchaseType PurchaseType;

        protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId) { PurchaseType = purchaseType; }

        public int Take(int amount) { return StoreInventory.TakeItem(ItemId, amount); }
    }

    public class VirtualGood : PurchasableVirtualItem
    {
        public VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }
    }

    public class LifetimeVG : VirtualGood
    {
        public LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }
    }

    public class EquippableVG : LifetimeVG
    {
        public EquippableVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }
    }

    public class UpgradeVG : LifetimeVG
    {
        public UpgradeVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }
    }

    public class VirtualCurrency : VirtualItem
    {
        public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) { }
    }

    public class VirtualCurrencyPack : PurchasableVirtualItem
    {
        public VirtualCurrencyPack(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }
    }

    public class VirtualCategory { }

    public class VirtualItemNotFoundException : Exception
    {
        public VirtualItemNotFoundException(string itemId) : base("Virtual item was not found: " + itemId) { }
    }

    public static class StoreEvents
    {
        public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
        public static Action<PurchasableVirtualItem> OnMarketRefund;
        public static Action<PurchasableVirtualItem, string> OnItemPurchased;
        public static Action<EquippableVG> OnGoodEquipped;
        public static Action<EquippableVG> OnGoodUnEquipped;
        public static Action<VirtualGood, UpgradeVG> OnGoodUpgrade;
        public static Action OnBillingSupported;
        public static Action OnBillingNotSupported;
        public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted;
        public static Action<PurchasableVirtualItem> OnItemPurchaseStarted;
        public static Action<string> OnUnexpectedErrorInStore;
        public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged;
        public static Action<VirtualGood, int, int> OnGoodBalanceChanged;
        public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
        public static Action OnRestoreTransactionsStarted;
        public static Action<bool> OnRestoreTransactionsFinished;
        public static Action OnSoomlaStoreInitialized;
        public static Action OnIabServiceStarted;
        public static Action OnIabServiceStopped;
    }

    public static class SoomlaStore
    {
        internal static IStoreAssets assets;

        public static void Initialize(IStoreAssets storeAssets)
        {
            assets = storeAssets;
            StoreEvents.OnSoomlaStoreInitialized?.Invoke();
        }

        /// <summary>The market has nothing to restore: it finishes with success and changes no balance.</summary>
        public static void RestoreTransactions()
        {
            StoreEvents.OnRestoreTransactionsStarted?.Invoke();
            StoreEvents.OnRestoreTransactionsFinished?.Invoke(true);
        }

        public static void StopIabServiceInBg() { StoreEvents.OnIabServiceStopped?.Invoke(); }
    }

    public static class StoreInventory
    {
        private static readonly Dictionary<string, int> balances = new Dictionary<string, int>();

        /// <summary>
        /// An item id that was never given returns 0 here. Soomla's own
        /// StoreInventory.GetItemBalance throws VirtualItemNotFoundException for an id that is not
        /// among the store's assets.
        /// </summary>
        public static int GetItemBalance(string itemId) { return balances.TryGetValue(itemId, out var b) ? b : 0; }

        /// <summary>The purchase is started and then cancelled: this store takes no payment.</summary>
        public static void BuyItem(string itemId)
        {
            // An id missing from the assets throws, as in Soomla. A known item's purchase,
            // however, never reaches a market and fires only the started and cancelled events.
            var item = Find(itemId);
            StoreEvents.OnMarketPurchaseStarted?.Invoke(item);
            StoreEvents.OnMarketPurchaseCancelled?.Invoke(item);
        }

        public static void GiveItem(string itemId, int amount) { Change(itemId, amount); }

        public static int TakeItem(string itemId, int amount) { return Change(itemId, -amount); }

        private static int Change(string itemId, int amount)
        {
            int balance = Math.Max(0, GetItemBalance(itemId) + amount);
            balances[itemId] = balance;
            if (SoomlaStore.assets?.GetGoods().FirstOrDefault(g => g.ItemId == itemId) is VirtualGood good) StoreEvents.OnGoodBalanceChanged?.Invoke(good, balance, amount);
            return balance;
        }

        private static PurchasableVirtualItem Find(string itemId)
        {
            var item = SoomlaStore.assets == null ? null : SoomlaStore.assets.GetGoods().FirstOrDefault(g => g.ItemId == itemId);
            if (item == null) throw new VirtualItemNotFoundException(itemId);
            return item;
        }
    }
}
