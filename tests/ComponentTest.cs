/// <summary>Scene 1, the reusable components.</summary>
public abstract class ComponentTest : SceneTest
{
    protected ComponentTest() : base(1) { }
}
