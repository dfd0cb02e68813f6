/*
 * Relays nail swings between CelesteNet players: HitGhost sends the local player's swing
 * direction, Handle queues directions received from other players by player ID, and Update turns
 * each queued entry into a short NailHitbox on the matching Ghost entity. The client context is
 * static and set by the constructor, so HitGhost sends nothing until a component has been built.
 */
using System.Collections.Generic;
using Celeste.Mod.CelesteNet.Client;
using Celeste.Mod.CelesteNet.Client.Components;
using Celeste.Mod.CelesteNet.Client.Entities;
using Celeste.Mod.CelesteNet.DataTypes;
using Celeste.Mod.Ixsalia.Components;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Ixsalia.CelesteNet;

public class NailComponent : CelesteNetGameComponent
{
    public static Dictionary<uint, Vector2> Queue = new();

    private static CelesteNetClientContext clientCtx;

    public NailComponent(CelesteNetClientContext ctx, Game game) : base(ctx, game)
    {
        clientCtx = ctx;
    }

    public static void HitGhost(Vector2 nailDir)
    {
        if (clientCtx?.Client?.PlayerInfo is not null)
            clientCtx.Client.Send(new NailData(clientCtx.Client.PlayerInfo, nailDir));
    }

    public void Handle(CelesteNetConnection con, NailData data)
    {
        if (data.Player == clientCtx.Client?.PlayerInfo) return;
        // Other vectors are dropped because NailHitbox looks directions up in fixed tables; e.g.
        // (0.5, 1) or (0, 0) is rejected here, while (1, -1) passes.
        if (!IsNailDirection(data.NailDir)) return;

        // TryAdd keeps the first queued direction if a second swing from the same player arrives
        // before Update consumes it.
        Queue.TryAdd(data.Player.ID, data.NailDir);
    }

    private static bool IsNailDirection(Vector2 dir) =>
        dir != Vector2.Zero && dir.X is -1f or 0f or 1f && dir.Y is -1f or 0f or 1f;

    public static void Update()
    {
        if (Queue.Count == 0) return;
        
        foreach (var ghost in Engine.Scene.Tracker.GetEntities<Ghost>())
        {
            if (Queue.TryGetValue(ghost.PlayerInfo.ID, out var nailDir))
            {
                ghost?.Add(new NailHitbox(0.1f, nailDir));
                Queue.Remove(ghost.PlayerInfo.ID);
            }
            
            if (Queue.Count == 0)
                return;
        }

        // Entries whose player has no Ghost in the scene are discarded here, not kept for later
        // frames.
        Queue = new Dictionary<uint, Vector2>();
    }
}
