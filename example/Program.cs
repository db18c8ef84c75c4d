/*
 * Runs the battle headless. It reads the game time and seed from the arguments and builds the
 * scene, then attaches printing handlers to the game, projectile, effect and base events. It steps
 * the engine in 1/30 s frames until that time is reached, then prints the living soldiers per team
 * and each base's holder. The handlers are attached after Build because they need the objects
 * Build creates.
 */
using System;
using System.Globalization;
using UnityEngine;

// The start: the battle for a given game time and seed (arguments: seconds, seed), printed from the game's own events.
public static class Program
{
    const float kFrameTime = 1f / 30f;

    public static int Main(string[] inArgs)
    {
        // Defaults are 60 s and seed 1. The time is parsed with the invariant culture, so "90.5"
        // reads the same in every locale, and a malformed argument throws.
        float seconds = inArgs.Length > 0 ? float.Parse(inArgs[0], CultureInfo.InvariantCulture) : 60f;
        int seed = inArgs.Length > 1 ? int.Parse(inArgs[1]) : 1;
        // Seeded before Build, so every random draw in the run follows from the seed.
        UnityEngine.Random.InitState(seed);
        Battle.Scene scene = Battle.Build();

        scene.mGame.HandleSoldierSpawn += inSoldier => Print("spawn: team " + TeamOf(inSoldier) + ", living " + Living(TeamOf(inSoldier)));
        scene.mGame.HandleSoldierDeath += inTeamId => Print("death: team " + inTeamId + ", living " + Living(inTeamId));
        NoFPSProjectiles.Instance().HandleFireProjectile += (inDef, inActorId, inVel, inPos, inRot) => Print("shot from " + Format(inPos));
        Fx.Instance().HandleEmitBlood += inHit => Print("hit at " + Format(inHit.mPos) + ", damage " + inHit.mDamage.ToString("F1", CultureInfo.InvariantCulture));
        foreach (Base b in scene.mBases)
        {
            // Each handler keeps its own base for the printed name.
            Base theBase = b;
            theBase.HandleChangeTeamId += inTeamId => Print(theBase.name + " captured by team " + inTeamId);
        }
        // At game over, base 0's team is printed as the winner, on the message's premise that one
        // team then holds all bases.
        scene.mGame.HandleGameOver += () => Print("game over: team " + TeamOf(scene.mBases[0]) + " holds every base and wins");

        while (Time.time < seconds) Engine.Step(kFrameTime);

        Console.WriteLine("end after " + Time.time.ToString("F0", CultureInfo.InvariantCulture) + " s: living soldiers team 0: " + Living(0) + ", team 1: " + Living(1));
        foreach (Base b in scene.mBases) Console.WriteLine(b.name + " held by team " + TeamOf(b));
        return 0;
    }

    static void Print(string inText)
    {
        // Prefixes the game time to one decimal, padded to six characters, e.g. "[  12.3 s] ".
        Console.WriteLine("[" + Time.time.ToString("F1", CultureInfo.InvariantCulture).PadLeft(6) + " s] " + inText);
    }

    static string Format(Vector3 inPos)
    {
        // Only x and z, the ground-plane coordinates, rounded to whole metres.
        return "(" + inPos.x.ToString("F0", CultureInfo.InvariantCulture) + ", " + inPos.z.ToString("F0", CultureInfo.InvariantCulture) + ")";
    }

    static int TeamOf(Soldier inSoldier)
    {
        // -1 comes back when no part answers the request.
        int teamId = -1;
        inSoldier.RequestTeamId(ref teamId);
        return teamId;
    }

    static int TeamOf(Base inBase)
    {
        int teamId = -1;
        inBase.RequestTeamId(ref teamId);
        return teamId;
    }

    // Soldiers of the team that are in the world and alive.
    static int Living(int inTeamId)
    {
        // Counts over the active soldiers found in the world. Health starts at 0, so a soldier
        // whose health nobody reports counts as dead.
        int count = 0;
        foreach (Soldier s in (Soldier[])UnityEngine.Object.FindObjectsOfType(typeof(Soldier)))
        {
            float health = 0f;
            s.RequestHealth(ref health);
            if (health > 0f && TeamOf(s) == inTeamId) count++;
        }
        return count;
    }
}
