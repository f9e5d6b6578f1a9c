// Stand-in for Gaia's ResourceProtoDNA, the resource record a ProtoDNAInst points at. src/ only
// holds it in a field, so it has no members here.
namespace Gaia
{
    public class ResourceProtoDNA
    {
    }
}
