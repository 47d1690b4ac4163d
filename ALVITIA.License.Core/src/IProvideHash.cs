using System.Text;

namespace ALVITIA.License.Core
{
    /// <summary>
    /// Объект, данные которого подписываются
    /// </summary>
    public interface IProvideHash
    {
        void AppendData(StringBuilder sb);
    }
}
