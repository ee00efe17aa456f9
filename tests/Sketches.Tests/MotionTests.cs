/*
 * Steps each motion component for many frames and bounds the result: PerlinMovement's offset from
 * its start, PerlinRotation's angle from identity, and LazyFollow's lag behind a moving target,
 * with its height left untouched.
 */
using UnityEngine;
using Xunit;

namespace Sketches.Tests
{
    public class MotionTests : EngineTest
    {
        [Fact]
        public void PerlinMovement_DriftsAroundTheStartWithinHalfTheScale()
        {
            var mover = Add<PerlinMovement>();
            mover.transform.localPosition = new Vector3(5f, 0f, 0f);
            // With scale 2, each drift axis stays within half the scale, ±1 around the start at x
            // 5.
            mover.scale = 2f;
            var seen = new System.Collections.Generic.HashSet<Vector3>();
            for (int i = 0; i < 120; i++)
            {
                StandIn.Step(0.05f);
                Vector3 offset = mover.transform.localPosition - new Vector3(5f, 0f, 0f);
                Assert.InRange(offset.x, -1f, 1f);
                Assert.InRange(offset.y, -1f, 1f);
                // Only x and y drift; z stays at its start.
                Assert.Equal(0f, offset.z);
                seen.Add(mover.transform.localPosition);
            }
            // More than 60 distinct positions across 120 frames shows the object keeps moving
            // rather than sitting still.
            Assert.True(seen.Count > 60);
        }

        [Fact]
        public void PerlinRotation_SwaysAroundTheStartRotation()
        {
            var rotator = Add<PerlinRotation>();
            rotator.scale = 10f;
            float maxAngle = 0f;
            for (int i = 0; i < 120; i++)
            {
                StandIn.Step(0.05f);
                maxAngle = Mathf.Max(maxAngle, Quaternion.Angle(Quaternion.identity, rotator.transform.localRotation));
            }
            // With scale 10 the sway must be above 0.1 degrees and stay under 7.1 degrees.
            Assert.InRange(maxAngle, 0.1f, 7.1f);
        }

        [Fact]
        public void LazyFollow_StaysWithinMaxSeparationOnXZ_AndKeepsY()
        {
            var target = new GameObject("Target").transform;
            var follower = Add<LazyFollow>();
            follower.transform.position = new Vector3(0f, 3f, 0f);
            follower.target = target;
            follower.maxSeparation = new Vector2(1f, 1f);
            follower.smoothTime = 0.05f;
            StandIn.Step();
            for (int i = 0; i < 200; i++)
            {
                // Over 200 frames the target moves 10 on x and 4 on z, so the follower must trail
                // it within the 1 × 1 separation.
                target.position += new Vector3(0.05f, 0f, 0.02f);
                StandIn.Step();
            }
            Vector3 gap = target.position - follower.transform.position;
            Assert.InRange(gap.x, 0.5f, 1.2f);
            Assert.InRange(gap.z, 0f, 1.2f);
            // The target sits at height 0, yet the follower keeps its own y of 3.
            Assert.Equal(3f, follower.transform.position.y, 4);
        }
    }
}
