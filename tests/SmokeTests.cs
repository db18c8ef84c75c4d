using UnityEngine;
using Xunit;

public class SmokeTests : World
{
    [Fact]
    public void BattleBuilds()
    {
        Battle.Scene scene = Battle.Build();
        Run(1f);
        Assert.NotNull(scene.mGame);
    }
}
