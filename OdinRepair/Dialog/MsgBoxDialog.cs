namespace OdinRepair.Dialog
{
    //关闭程序
    public delegate void DelegateCloseApp();

}
