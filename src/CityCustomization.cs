/*
 * Synced record of one city customization and whether it is active. Its static data is read from
 * the game data by uid and cached on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor {
[NetworkObjectMetaData]
public class CityCustomization : NetworkObject, IComparable {
  [NetworkObjectAttributeAlias("uid")]
  public string uid;
  [NetworkObjectAttributeAlias("active")]
  public bool active;

  public CityCustomization() {
  }

  private CityCustomizationData _data;
  public CityCustomizationData data {
    get {
      if(_data == null) {
        _data = Game.instance.data.cityCustomizationsData[uid];
      }
      return _data;
    }
  }

  /// <summary>
  /// The argument must be a dictionary with a "uid" entry, not another CityCustomization. Any other
  /// object makes the "as" cast yield null.
  /// </summary>
  public int CompareTo(object obj) {
    Dictionary<string, object> a = obj as Dictionary<string, object>;
    return uid.CompareTo(a["uid"]);
  }
}
}
