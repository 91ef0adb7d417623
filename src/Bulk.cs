/*
 * A synced bulk record with a state, start and end times, three item flags and a local completion
 * time. Its static data is looked up by uid on each read.
 */
using UnityEngine;

namespace Bellanor {
[NetworkObjectMetaData]
public class Bulk: NetworkObject {

  [NetworkObjectAttributeAlias("uid")]
  public Field<string> uid;
  [NetworkObjectAttributeAlias("state")]
  public Field<long> state;
  [NetworkObjectAttributeAlias("start")]
  public Field<long> start;
  [NetworkObjectAttributeAlias("end")]
  public Field<long> end;
  [NetworkObjectAttributeAlias("item1")]
  public Field<bool> item1;
  [NetworkObjectAttributeAlias("item2")]
  public Field<bool> item2;
  [NetworkObjectAttributeAlias("item3")]
  public Field<bool> item3;
  [NetworkObjectAttributeAlias("secondsEndsIn")]
  public FieldTime localCompleteAt;

  public enum State {
    None = 0,
    Visit = 1,
    Wait = 2,
    Ack = 3
  }

  public Bulk() {
  }

  public BulkData data {
    get {
      return Game.instance.data.FindBulk(this.uid);
    }
  }

  public Bulk.State currentState {
    get {
      // The cast does not range-check, so a stored value outside 0–3 becomes an unnamed State.
      return (Bulk.State) (int) this.state.value;
    }
  }
}
}
