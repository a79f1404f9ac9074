using System.Runtime.InteropServices;

namespace TorraNor.FODDs.vyg2FOD
{
    // The classes' own COM interfaces. The host calls the classes through their dispatch
    // interfaces, so these declare no members.
    [ComVisible(true)]
    public interface _vyg2File
    {
    }

    [ComVisible(true)]
    public interface _vyg2GrainReader
    {
    }

    [ComVisible(true)]
    public interface _vyg2CottonReader
    {
    }

    [ComVisible(true)]
    public interface _vyg2AppliedReader
    {
    }

    [ComVisible(true)]
    public interface _vyg2ForageReader
    {
    }

    [ComVisible(true)]
    public interface _vyg2Writer
    {
    }
}
