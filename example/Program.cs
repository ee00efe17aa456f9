// The host's part, in short: builds a small scene in code, adds the project's components, runs frames and prints what changed.
using System;
using UnityEngine;

StandIn.Reset();

var target = new GameObject("Target");
var drift = target.AddComponent<PerlinMovement>();
drift.scale = 4f;

var follower = new GameObject("Follower");
follower.transform.position = new Vector3(0f, 1f, -2f);
var follow = follower.AddComponent<LazyFollow>();
follow.target = target.transform;
follow.maxSeparation = new Vector2(0.5f, 0.5f);
follow.smoothTime = 0.1f;

var ticker = new GameObject("Ticker").AddComponent<InvokeOnInterval>();
ticker.interval = 0.75f;
ticker.canRepeatInvoke = true;
ticker.action.AddListener(() => Console.WriteLine($"  interval fired at t={Time.time:0.00}s"));

const float dt = 1f / 60f;
for (int frame = 1; frame <= 180; frame++)
{
    StandIn.Step(dt);
    if (frame % 30 == 0)
        Console.WriteLine($"t={Time.time:0.00}s target={target.transform.position} follower={follower.transform.position}");
}
