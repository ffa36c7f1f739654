namespace DSP
{
    class DummyMock
    {
    }

    
}
