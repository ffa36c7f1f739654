/*
 * Declares an empty internal class, DummyMock, in the DSP namespace.
 */
namespace DSP
{
    class DummyMock
    {
    }

    
}
