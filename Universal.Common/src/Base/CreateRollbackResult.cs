/*
 * Outcomes of creating a rollback: crOK plus four failure codes.
 */
namespace Universal.Common.Base
{
    public enum CreateRollbackResult
    {
        crOK,
        crNoBaseRollback,
        crFewFrames,
        crNotEnoughMemory,
        crSrcDecoderClosed
    }

}
