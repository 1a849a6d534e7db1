// Stand-in for the DAL's LNodeThread (target topology): a thread node of the target, which this
// library only passes on to its readers.
namespace Intel.DAL.Services.TargetTopology
{
    public class LNodeThread
    {
    }
}
