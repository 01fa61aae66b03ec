namespace IXVEVO.Vision.MgrSol
{
    /// <summary>
    /// Return-code offset of the solution manager, added to the 700000/800000 bases of its log codes.
    /// </summary>
    public static class RtnCSolMgr
    {
        public const uint Code = 3000;
    }
}
