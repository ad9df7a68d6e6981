/*
 * The same kind and name always give the same Guid, from an MD5 hash.
 */
using System.Security.Cryptography;
using System.Text;

namespace LayoutHelper.Layout;

public static class StableId
{
    public static Guid From(string kind, string name)
        => new(MD5.HashData(Encoding.UTF8.GetBytes("LayoutHelper/" + kind + "/" + name)));
}
