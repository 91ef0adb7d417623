using System;
using UnityEngine;

namespace Bellanor {
  public class AdLimits {

    public enum Type {
      Trialpay,
      Tapjoy,
      Fyber
    }

    // How long does the cap carry over until it resets
    const int RESET_DELAY = 60 * 60 * 24;

    // Maximum number of ads per day
    const int MAX_ADS_NON_PAYER = 120;
    const int MAX_ADS_PAYER = 150;

    /// <summary>
    /// Trialpay and Tapjoy report OfferWallEnabled. Fyber is capped once the streak reaches the
    /// daily limit and fewer than 86,400,000 ms (RESET_DELAY * 1000) have passed since
    /// firstWatchedAdTime.
    /// </summary>
    public static bool HasReachedCap(Type type) {
      switch (type) {
        case Type.Trialpay:
        case Type.Tapjoy:
          return Game.instance.user.OfferWallEnabled;
        case Type.Fyber:
          // do a defensive check to ensure that the daily ad view limit is never 0.
          if (Game.instance.user.dailyAdViewLimit == 0) return true;

          // Milliseconds since the Unix epoch, in the same unit as firstWatchedAdTime.
          TimeSpan t = (DateTime.UtcNow - new DateTime (1970, 1, 1));
          double nowMilliseconds = Math.Round(t.TotalMilliseconds);

          // The 1 day delay to reset is applied after the max ads have been viewed in a day.
          return Game.instance.user.watchedAdsStreak >= Game.instance.user.dailyAdViewLimit &&
                 Game.instance.user.firstWatchedAdTime + RESET_DELAY * 1000 >= nowMilliseconds;
      }
      // Any other type counts as capped.
      return true;
    }

    public static void Consume(Type type) {
      // Save right away so it doesn't get lost
      Game.instance.gameCookie.Flush();
          
      Logger.Log(LogCategory.Game, "AdLimit:Consume:{0} +1", Game.instance.user.Id);
    }

    private static string GetCookieKey(string sufix) {
      return string.Format("{0}:{1}", Game.instance.user.Id, sufix);
    }
  }
}
