// Stand-in for OpenPop.NET's message types (not served here), written for this project: the traverser
// interfaces of projects/Base/OpenPop name them, and no member of theirs is called.
namespace OpenPop.Mime
{
    public class Message
    {
    }

    public class MessagePart
    {
    }
}
