// Stand-in for the outside packages the scripts import (I2 Localization, SimpleUtil); nothing of them is called.
namespace I2.Loc
{
    internal class Placeholder
    {
    }
}

namespace SimpleUtil
{
    internal class Placeholder
    {
    }
}
