/*
 * Synced counters for one charm, identified by uid. LogData prints the uid and the total, acquired
 * and used counts to the Unity console.
 */
using UnityEngine;

namespace Bellanor {
[NetworkObjectMetaData]
public class Charm : NetworkObject {
  [NetworkObjectAttributeAlias("uid")]
   public string uid;
     [NetworkObjectAttributeAlias("total")]
     public Field<int> Total;
     [NetworkObjectAttributeAlias("acquired")]
     public Field<int> Acquired;
     [NetworkObjectAttributeAlias("used")]
     public Field<int> Used;

	public Charm(string uid){
		this.uid = uid;
	}

  public Charm() {
  }

  public void LogData(){
    Debug.Log("uid:" + uid + " total:" + Total + " acquired:" + Acquired + " used:" + Used);
  }
}
}
