namespace Jalrarex.Unity.Content
{
    public interface IObjectDestructor
    {
        bool CanDestroy(string path, object value);

        void Destroy(string path, object value);
    }
}
