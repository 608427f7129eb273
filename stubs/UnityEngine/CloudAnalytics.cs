// Stand-in for UnityEngine.Cloud.Analytics (Unity 4.6 Cloud Analytics plug-in): the namespace that the code aliases;
// nothing in it is used.
namespace UnityEngine.Cloud.Analytics
{
    public static class UnityAnalytics
    {
    }
}
