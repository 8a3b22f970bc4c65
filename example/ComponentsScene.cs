/// <summary>Scene 1: the reusable components, one object each (filled by a later issue).</summary>
public static partial class Scenes
{
    static void BuildComponents()
    {
    }
}
