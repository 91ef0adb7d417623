/*
 * Supplies blueprint fragment display values: a fixed uid and sprite, a localized name, and the
 * user's live fragment count.
 */
using UnityEngine;

namespace Bellanor {
public class Bpf {

  public string uid;
  public string name;
  public string sprite;

  public Bpf() {
    this.uid = "bpf";
    this.name = Game.instance.text.GetText("roulette_bpf", true, true, false);
    this.sprite = "fragment.$ns";
  }

  public Field<long> getBpfCount() {
    return Game.instance.user.bluePrintFragments;
  }
}
}
