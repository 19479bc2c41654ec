/*
 * Holds a name and one more string value, with no behaviour.
 */
namespace IxteRix.Common.NetCheck
{
    public class CheckUnit
    {
        public string Name { get; set; }
        public string MyProperty { get; set; }
    }
}
