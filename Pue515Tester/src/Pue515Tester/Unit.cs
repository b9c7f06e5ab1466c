/*
 * Weighing units numbered from 0; JEDN_END, 6, follows the last.
 */
namespace Pue515Tester
{
    public enum Unit
    {
        g,
        kg,
        lb,
        oz,
        ct,
        N,
        JEDN_END
    }
}
