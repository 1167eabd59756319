/*
 * Exposes a named setting as a read-only PARAMETER and VALUE string pair.
 */
namespace Dalrazo.Data {
    public interface INlsXXXParameter {
        string PARAMETER {get;}
        string VALUE {get;}
    }
}
