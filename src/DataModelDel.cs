using System.Windows.Forms;
using CommonLib;

/// <summary>
/// RecPlatform에서 사용 하는 delegate 모음
/// </summary>
namespace DllSystemMan
{
    public delegate uint DeleGetNextMediaID();

    public delegate void Dele_Close();

    public delegate void Dele_updateMousetick();

    public delegate CommonLib.IManager.BaseFormMan Dele_CreateViewMan(MAN_TYPE nManType);
}
