using UnityEngine;
using Xunit;

public class BuildTests
{
    static void Near(Vector3 want, Vector3 got) => Assert.True((want - got).magnitude < 1e-4f, $"{want} != {got}");

    static Rigidbody Body(string name, float mass, Vector3 velocity)
    {
        Rigidbody body = new GameObject(name).AddComponent<Rigidbody>();
        body.mass = mass;
        body.velocity = velocity;
        return body;
    }

    // Drag per local axis -2·c·v·|v| in world space: local v (-3, 2, 10) gives (54, -32, -100) local = (-100, -32, -54) world,
    // once a physics step, at one frame a step or four.
    [Theory, InlineData(0.02f), InlineData(0.005f)]
    public void AerodynamicResistancePushesAgainstLocalVelocity(float frameTime)
    {
        Game.Reset();
        Rigidbody body = Body("Car", 50, new Vector3(10, 2, 3));
        body.transform.rotation = Quaternion.Euler(0, 90, 0);
        body.gameObject.AddComponent<AerodynamicResistance>();
        Host.RunSeconds(0.02f, frameTime);
        Near(new Vector3(10, 2, 3) + new Vector3(-100, -32, -54) * (0.02f / 50), body.velocity);
    }

    // Lift liftCoefficient·speed² along the wing's up (-x here) goes to the first rigidbody above it, once a physics step at one
    // frame a step or four; a wing without one does nothing.
    [Theory, InlineData(0.02f), InlineData(0.005f)]
    public void WingLiftsFirstRigidbodyUpTheHierarchy(float frameTime)
    {
        Game.Reset();
        Rigidbody outer = Body("Outer", 100, new Vector3(0, 0, 20));
        Rigidbody inner = Body("Inner", 100, new Vector3(0, 0, 20));
        inner.transform.parent = outer.transform;
        Transform holder = new GameObject("Holder").transform;
        holder.parent = inner.transform;
        GameObject wing = new GameObject("Wing");
        wing.transform.parent = holder;
        wing.transform.rotation = Quaternion.Euler(0, 0, 90);
        wing.AddComponent<Wing>();
        Rigidbody free = Body("Free", 100, new Vector3(0, 0, 20));
        new GameObject("Loose Wing").AddComponent<Wing>();
        string log = Game.Logged(() => Host.RunSeconds(0.02f, frameTime));
        Near(new Vector3(0.04f, 0, 20), inner.velocity);
        Near(new Vector3(0, 0, 20), outer.velocity);
        Near(new Vector3(0, 0, 20), free.velocity);
        Assert.DoesNotContain("Error", log);
    }

    // The Track scene's main and rear-view cameras cull their layers at the scripts' distances.
    [Fact]
    public void TrackCamerasCullLayersAtTheirDistances()
    {
        Game.Load(Scenes.Track);
        float[] main = GI_RaceCameraManager.Instance.RaceCamera.camera.layerCullDistances;
        float[] rear = GI_RaceCameraManager.Instance.camera.layerCullDistances;
        int car = LayerMask.NameToLayer("Car"), props = LayerMask.NameToLayer("Props");
        int armco = LayerMask.NameToLayer("Track Barriers"), signs = LayerMask.NameToLayer("Signs");
        Assert.Equal(new float[] { 0, 200, 0, 200, 0 }, new[] { main[car], main[props], main[armco], main[signs], main[0] });
        Assert.Equal(new float[] { 200, 50, 30, 20, 0 }, new[] { rear[car], rear[props], rear[armco], rear[signs], rear[0] });
    }
}
