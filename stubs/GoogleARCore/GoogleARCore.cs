// Stand-in for the phone's AR service (GoogleARCore): the session's status and the horizontal
// surfaces are what the host says the device sees; raycasts go from Camera.main through a screen
// point against those surfaces within their extents. Only the members the scripts call, plus the
// host's setters.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GoogleARCore
{
    public enum SessionStatus { Tracking = 100, LostTracking = 101 }
    public enum TrackableQueryFilter { All = 0, New = 1 }

    [Flags]
    public enum TrackableHitFlags
    {
        PlaneWithinPolygon = 1, FeaturePointWithSurfaceNormal = 16
    }

    public abstract class Trackable
    {
        /// <summary>A GameObject with an Anchor component at the pose.</summary>
        public Anchor CreateAnchor(Pose pose)
        {
            var go = new GameObject("Anchor");
            go.transform.position = pose.position;
            go.transform.rotation = pose.rotation;
            var anchor = go.AddComponent<Anchor>();
            return anchor;
        }
    }

    /// <summary>A horizontal surface: its centre pose and its extents in metres.</summary>
    public sealed class TrackedPlane : Trackable
    {
        public Pose CenterPose { get; internal set; }
        public float ExtentX { get; internal set; }
        public float ExtentZ { get; internal set; }
    }

    public sealed class Anchor : MonoBehaviour { }

    public struct TrackableHit
    {
        public Pose Pose { get; internal set; }
        public float Distance { get; internal set; }
        public Trackable Trackable { get; internal set; }
    }

    public static class Session
    {
        static readonly List<TrackedPlane> planes = new List<TrackedPlane>();
        static readonly List<TrackedPlane> fresh = new List<TrackedPlane>();

        static Session()
        {
            Engine.FrameEnded += () => fresh.Clear();
            Engine.Resetting += () => { planes.Clear(); fresh.Clear(); Status = SessionStatus.Tracking; };
        }

        public static SessionStatus Status { get; private set; } = SessionStatus.Tracking;

        // ---- the host's side
        public static void SetStatus(SessionStatus status) { Status = status; }
        /// <summary>The device detects a horizontal surface centred at centre, extentX by extentZ metres.</summary>
        public static TrackedPlane AddPlane(Vector3 centre, float extentX, float extentZ)
        {
            var p = new TrackedPlane { CenterPose = new Pose(centre, Quaternion.identity), ExtentX = extentX, ExtentZ = extentZ };
            planes.Add(p);
            fresh.Add(p);
            return p;
        }

        /// <summary>New gives the planes first reported since the previous frame, All every plane.</summary>
        public static void GetTrackables<T>(List<T> trackables, TrackableQueryFilter filter = TrackableQueryFilter.All) where T : Trackable
        {
            trackables.Clear();
            trackables.AddRange((filter == TrackableQueryFilter.New ? fresh : planes).OfType<T>());
        }

        internal static IEnumerable<TrackedPlane> Planes { get { return planes; } }
    }

    public static class Frame
    {
        /// <summary>The ray from Camera.main through the screen point against the planes, nearest hit first.</summary>
        public static bool Raycast(float x, float y, TrackableHitFlags filter, out TrackableHit hitResult)
        {
            hitResult = default(TrackableHit);
            var cam = Camera.main;
            if (cam == null || Session.Status != SessionStatus.Tracking) return false;
            var ray = cam.ScreenPointToRay(new Vector3(x, y, 0));
            float best = float.PositiveInfinity;
            foreach (var p in Session.Planes)
            {
                var normal = p.CenterPose.rotation * Vector3.up;
                float denom = Vector3.Dot(normal, ray.direction);
                if (Math.Abs(denom) < 1e-6f) continue;
                float t = Vector3.Dot(p.CenterPose.position - ray.origin, normal) / denom;
                if (t < 0 || t >= best) continue;
                var point = ray.GetPoint(t);
                var local = Quaternion.Inverse(p.CenterPose.rotation) * (point - p.CenterPose.position);
                if (Math.Abs(local.x) > p.ExtentX / 2 || Math.Abs(local.z) > p.ExtentZ / 2) continue;
                best = t;
                hitResult = new TrackableHit
                {
                    Pose = new Pose(point, p.CenterPose.rotation), Distance = t, Trackable = p
                };
            }
            return !float.IsPositiveInfinity(best);
        }
    }

    public sealed class ARCoreSession : MonoBehaviour { }

    /// <summary>Answers from UnityEngine.Input, as on the device (the scripts name it but call none of it).</summary>
    public static class InstantPreviewInput { }

    /// <summary>Grants a requested permission unless the host says the user denies it.</summary>
    public static class AndroidPermissionsManager
    {
        static readonly HashSet<string> granted = new HashSet<string>();
        static bool denyNext;
        static AndroidPermissionsManager() { Engine.Resetting += () => { granted.Clear(); denyNext = false; }; }

        /// <summary>The host's side: the user's answer to the next request.</summary>
        public static void SetNextAnswer(bool allow) { denyNext = !allow; }

        public static bool IsPermissionGranted(string permissionName) { return granted.Contains(permissionName); }
        public static void RequestPermission(string permissionName)
        {
            if (denyNext) granted.Remove(permissionName);
            else granted.Add(permissionName);
            denyNext = false;
        }
    }
}

namespace GoogleARCore.HelloAR
{
    /// <summary>Shows a detected plane: follows its pose and extents.</summary>
    public sealed class TrackedPlaneVisualizer : MonoBehaviour
    {
        TrackedPlane plane;
        public void Initialize(TrackedPlane plane)
        {
            this.plane = plane;
            Follow();
        }
        void Update() { Follow(); }
        void Follow()
        {
            if (plane == null) return;
            transform.position = plane.CenterPose.position;
            transform.rotation = plane.CenterPose.rotation;
            transform.localScale = new Vector3(plane.ExtentX, 1, plane.ExtentZ);
        }
    }
}
