/// <summary>
/// What the spawn controller reads. Its fields and its data file come with the spawn controller.
/// </summary>
public class SpawnData
{
}
