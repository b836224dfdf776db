/*
 * Keeps a persisted per-order record of an in-app purchase's analytics event and uploads it once
 * both the purchase has been processed and its receipt verified, whichever of the two happens
 * first. Each entry point funnels through the insert helper, which finds or creates the record
 * under its order id in the persisted pending dictionary and attaches any tracking event or
 * product it is given. The send routine then zeroes revenue for unverified or sandbox orders and
 * strips rewards for unprocessed ones, uploads, and removes the record. A periodic cleanup uploads
 * orders older than five minutes in their incomplete state and drops them.
 */
using ZENLANIX;
using System.Collections.Generic;
using UnityEngine.Purchasing;
/// <summary>
/// Pending state for one order, stored by order id until its tracking event is uploaded.
/// </summary>
public class PurchaseTrackingEventStorage
{
  public bool _verified;
  public bool _processed;
  public TrackingEvent _tracking;
  public Product _product;

  /// <summary>
  /// Debug summary; usd is printed with thousands separators and no decimals, and is empty when
  /// there is no tracking event.
  /// </summary>
  public override string ToString()
  {
    return "processed=" + _processed +
    ", verified=" + _verified +
    ", date=" + (_tracking == null ? "null" : _tracking.date.ToUniversalTime().ToString()) +
    ", trackingSku=" + (_tracking == null ? "null" : _tracking.sku) +
    ", productSku=" + (_product == null ? "null" : _product.definition.id) +
    ", sandbox=" + (_tracking != null && _tracking.dev) +
    ", usd=" + (_tracking != null ? _tracking.usd.ToString("N0") : string.Empty);
  }
}

public static class PurchaseTrackingEventStorageManager
{
  /// <summary>
  /// Find-or-create: a repeated order id returns the existing record, so later calls fill in fields
  /// the first call lacked and leave the rest unchanged.
  /// </summary>
  private static PurchaseTrackingEventStorage PurchaseTracking_Insert(string orderId, TrackingEvent te, Product p, bool isSandbox)
  {
    PersistedDataLog _persistedDataLog = DataPersister.instance._log;
    // The dictionary is created lazily, so the persisted log may hold null here.
    if (_persistedDataLog._pendingIapEvents == null)
      _persistedDataLog._pendingIapEvents = new Dictionary<string, PurchaseTrackingEventStorage>();

    PurchaseTrackingEventStorage _ptes = null;
    if (false == _persistedDataLog._pendingIapEvents.TryGetValue(orderId, out _ptes))
    {
      _ptes = new PurchaseTrackingEventStorage();
      _persistedDataLog._pendingIapEvents.Add(orderId, _ptes);
    }
    if (te != null)
    {
      // Stamps an event with no date with the current server time, which is the age the cleanup
      // later measures.
      if (false == HelperMethods.IsSet(te.date))
        te.date = ServerTimeManager.instance.GetServerTimeUtcNow(true);
      // The sandbox flag is written onto the event only here, so it applies only when a tracking
      // event is passed in.
      te.dev = isSandbox;
      _ptes._tracking = te;
    }
    if (p != null)
      _ptes._product = p;
    return _ptes;
  }

  internal static PurchaseTrackingEventStorage PurchaseTracking_NewOrder(string orderId, TrackingEvent te, Product p)
  {
    Debug.Log("PurchaseTracking_NewOrder: " + (orderId == null ? string.Empty : orderId) + ", teNull=" + (te == null) + ", pNull=" + (p == null));

    if (StringExtensions.IsEmpty(orderId))
    {
      Debug.LogError("PurchaseTracking_NewOrder: error, order is not set!");
      ConsoleLog.instance.SendLogDump(true, RemoteSaves.LogDumpType.GenericError);
      return null;
    }

    // Passes the event's own dev flag as the sandbox argument, so the flag written back onto the
    // event is the one it already had.
    return PurchaseTracking_Insert(orderId, te, p, te != null ? te.dev : false);
  }

  internal static void PurchaseTracking_OrderProcessed(string orderId, TrackingEvent te, Product p)
  {
    Debug.Log("PurchaseTracking_OrderProcessed: " + (orderId == null ? string.Empty : orderId) + ", teNull=" + (te == null) + ", pNull=" + (p == null));

    // Without an order id nothing can be stored, so the event is sent at once as processed but
    // unverified, which uploads it with zero revenue; a null event is not sent at all.
    if (StringExtensions.IsEmpty(orderId))
    {
      var _t = new PurchaseTrackingEventStorage();
      _t._tracking = te;
      _t._verified = false;
      _t._processed = true;
      PurchaseTracking_SendEvent(null, _t, false, false);

      Debug.LogError("PurchaseTracking_OrderProcessed: error, order is not set!");
      ConsoleLog.instance.SendLogDump(true, RemoteSaves.LogDumpType.GenericError);
      return;
    }

    // Track it as soon as we know the user will see something
    PurchaseTrackingEventStorage _ifExpiredThenInvalid = PurchaseTracking_Insert(orderId, te, p, te != null && te.dev);
    _ifExpiredThenInvalid._processed = true;
    PurchaseTracking_SendEvent(orderId, _ifExpiredThenInvalid);
  }

  internal static void PurchaseTracking_ReceiptVerified(string orderId, bool isSandbox)
  {
    if (StringExtensions.IsEmpty(orderId))
    {
      Debug.LogError("PurchaseTracking_ReceiptVerified: error, order is not set! isSandbox=" + isSandbox);
      ConsoleLog.instance.SendLogDump(true, RemoteSaves.LogDumpType.GenericError);
      return;
    }

    Debug.Log("PurchaseTracking_ReceiptVerified: " + orderId);

    // Update revenue from server
    PurchaseTrackingEventStorage _ifExpiredToo = PurchaseTracking_Insert(orderId, null, null, isSandbox);
    _ifExpiredToo._verified = true;
    PurchaseTracking_SendEvent(orderId, _ifExpiredToo);
  }

  /// <summary>
  /// Needs the server clock; without it nothing is aged or removed.
  /// </summary>
  internal static void PurchaseTracking_ClearOld()
  {
    Debug.Log("PurchaseTracking_ClearOld");

    var _dp = DataPersister.instance._log;
    if (null == _dp._pendingIapEvents)
      return;
    if (null == ServerTimeManager.instance)
      return;
    if (false == ServerTimeManager.instance._hasServerTime)
      return;

    List<string> _removeKeys = null;
    foreach (var _pair in _dp._pendingIapEvents)
    {
      var _val = _pair.Value;
      var _orderId = _pair.Key;
      var _now = ServerTimeManager.instance.GetServerTimeUtcNow(false);

      // Records with no event have nothing to upload and are dropped without sending.
      if (_val._tracking == null)
      {
        if (_removeKeys == null)
          _removeKeys = new List<string>();
        _removeKeys.Add(_pair.Key);
        continue;
      }

      if (false == HelperMethods.IsSet(_val._tracking.date))
        _val._tracking.date = ServerTimeManager.instance.GetServerTimeUtcNow(true);

      // Normally user waits a moment more before closing the popup, so
      // if IAP verification doesn't arrive by the time popup should be
      // dismissed. Normally these errors are ignored.
      if ((_now - _val._tracking.date.ToUniversalTime()).TotalMinutes > 5.0)
      {
        if (_removeKeys == null)
          _removeKeys = new List<string>();

        _removeKeys.Add(_pair.Key);

        // ifCompleted false sends even if a flag is missing, so send zeroes the revenue of an
        // unverified order; remove false because this dictionary is being enumerated.
        PurchaseTracking_SendEvent(orderId: _orderId, t: _val, ifCompleted: false, remove: false);
      }
    }

    if (_removeKeys != null)
    {
      // Keys are removed after the loop because changing a Dictionary while enumerating it throws.
      for (int _i = 0, _j = _removeKeys.Count; _i < _j; ++_i)
      {
        Debug.Log("PurchaseTracking_ClearOld: " + _removeKeys[_i]);
        _dp._pendingIapEvents.Remove(_removeKeys[_i]);
      }
    }
  }

  /// <summary>
  /// Mutates the stored event in place before uploading it.
  /// </summary>
  private static void PurchaseTracking_SendEvent(string orderId, PurchaseTrackingEventStorage t, bool ifCompleted = true, bool remove = true)
  {
    var _dp = DataPersister.instance._log;

    // Returns early while either flag is missing, leaving the record pending for the other call or
    // the cleanup.
    if (ifCompleted)
    {
      if (
        !t._processed ||
        !t._verified
        )
        return;
    }

    var te = t._tracking;
    if (te == null)
      return;

    if (!t._verified)
      te.usd = 0;

    if (te.dev)
    {
      te.usd = 0;
      // An existing note "x" becomes "sandbox: x", and an empty note becomes "sandbox".
      te.txt_val = "sandbox" + (StringExtensions.IsNotEmpty(te.txt_val) ? ": " + te.txt_val : string.Empty);
    }

    // Suppress metrics if verified but can't really be shown to the user
    if (!t._processed)
    {
      te.key_source = 0;
      te.coin_source = 0;
      te.gem_source = 0;
      te.exp_source = 0;
      te.tournament_gems_source = 0;
      te.vip_exp_source = 0;
    }

    // The sku may be replaced with an override sku before upload.
    te.sku = IapManager.GetOverrideSku(te.sku);

    Debug.Log("PurchaseTracking_SendEvent: " + orderId + " => " + t);
    TrackingEngine.UploadEvent(te, true);

    if (remove && StringExtensions.IsNotEmpty(orderId))
      _dp._pendingIapEvents.Remove(orderId);
  }
}
