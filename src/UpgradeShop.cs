/*
 * Describes a purchasable upgrade (name, texture name, cost, level and description text) and sends
 * the server command that performs it. UpgradeShop targets the next shop level and takes its cost
 * from that level's data.
 */
namespace Bellanor
{
public abstract class UpgradeShopBase
{
    protected ServerCommand _command;
    public string textureName { get; internal set; }
    public long cost { get; internal set; }
    public string detail { get; internal set; }
    public string name { get; internal set; }
    public long level { get; internal set; }

    public UpgradeShopBase(string upgradeName, long currentLevel)
    {
        level = currentLevel;
        name = upgradeName;
        textureName = "upgrade_" + name;
        // With ShopLevel 2, UpgradeShop passes level 3, so this reads "Upgrade shop from level 3
        // to 4".
        detail = string.Format("Upgrade {0} from level {1} to {2}", name, level, level + 1);
        _command = new ServerCommand();
    }

    public abstract void Execute();
}

public class UpgradeShop : UpgradeShopBase
{
    public UpgradeShop() : base("shop", Game.instance.user.ShopLevel + 1)
    {
        var data = Game.instance.data.GetShopLevelData(Game.instance.user.ShopLevel + 1);
        cost = data.cost;
    }

    public override void Execute()
    {
        // Always asks the server for a non-gem purchase with a gem prediction of 0.
        _command.Send(
                "command", "UpgradeShop",
                "useGems", false,
                "gemsPrediction", 0
            );
    }
}
}
