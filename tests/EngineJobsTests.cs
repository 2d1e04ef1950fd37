/*
 * Checks small per-frame components: followers that copy a transform's position, a background
 * layer easing toward a share of the main camera's yaw, and music fading in. Each test builds its
 * objects in a scene callback and wires private fields through Host.Set. It then steps frames or
 * simulated seconds and compares positions, angles or volume.
 */
using GarveVan.Camera;
using GarveVan.Environment;
using GarveVan.UI;
using UnityEngine;
using Xunit;

namespace GarveVan.Tests
{
    public class EngineJobsTests : SceneTest
    {
        [Fact]
        public void FollowersTakeTheirTargetsPositionEachFrameAndStayWithoutOne()
        {
            Transform rig = null;
            BackgroundFollow background = null, idleBackground = null;
            FollowPosition follower = null;
            Host.Load("Game", () =>
            {
                rig = new GameObject("CameraRig").transform;
                background = Add<BackgroundFollow>("Background");
                Host.Set(background, "cameraRig", rig);
                follower = Add<FollowPosition>("Follower");
                Host.Set(follower, "target", rig);
                // IdleBackground gets no cameraRig, so it must keep its own position rather than
                // fail or move.
                idleBackground = Add<BackgroundFollow>("IdleBackground");
                idleBackground.transform.position = new Vector3(1, 2, 3);
            });

            rig.position = new Vector3(10, 0, -5);
            Host.Frame();
            Assert.Equal(rig.position, background.transform.position);
            Assert.Equal(rig.position, follower.transform.position);
            rig.position = new Vector3(-4, 7, 0);
            Host.Frame();
            // Only the follower is checked again after the rig's second move.
            Assert.Equal(rig.position, follower.transform.position);
            Assert.Equal(new Vector3(1, 2, 3), idleBackground.transform.position);
        }

        [Fact]
        public void BackgroundLayerTurnsTowardAFractionOfTheMainCameraHeading()
        {
            BackgroundCameraRotation layer = null;
            Host.Load("Game", () =>
            {
                var cam = new GameObject("Main Camera") { tag = "MainCamera" };
                cam.AddComponent<UnityEngine.Camera>();
                cam.transform.rotation = Quaternion.Euler(0, 100, 0);
                layer = Add<BackgroundCameraRotation>("Stars");
            });

            Host.Frame();
            // First frame: smoothing 2 × 1/60 s of the way from 0° toward 0.3 × 100° = 30°.
            Assert.Equal(1f, layer.transform.eulerAngles.y, 2);
            Host.Run(10f);
            // After 10 s the smoothing has settled at 30°, which is 0.3 of the camera's 100°.
            Assert.Equal(30f, layer.transform.eulerAngles.y, 1);
        }

        [Fact]
        public void MusicPlaysAndFadesInToTheTargetVolume()
        {
            MusicFadeIn music = null;
            Host.Load("Boot", () => music = Add<MusicFadeIn>("Music"));
            var source = music.GetComponent<AudioSource>();

            // Playback starts on the first frame at a near-silent volume.
            Host.Frame();
            Assert.True(source.isPlaying);
            Assert.True(source.volume < 0.05f);
            Host.Run(1f);
            // About 0.3 after roughly 1 s and exactly 0.6 after roughly 2.1 s, which fits a linear
            // fade over about 2 s that then holds at the target.
            Assert.Equal(0.3f, source.volume, 1);
            Host.Run(1.1f);
            Assert.Equal(0.6f, source.volume, 3);
        }
    }
}
