namespace ezFinder.Models;

/// <summary>
/// Values are progress stages, not a contiguous range; POST_BUILD comes after PATH_END in value but
/// is meant near 90%.
/// </summary>
public enum MftPhase
{
    MFT_INDEX = 0,          // 0%
    
    MFT_PATH_BUILD = 1,     // 1% ~ 81%
    MFT_PATH_WRITE = 2,     // 82% ~ 99%
    MFT_PATH_END = 3,       // 100% (path update 완료 시)
    
    MFT_POST_BUILD = 4,     // 90% 정도에서 표시용으로 사용 가능
    
    MFT_END = 10,           // 100% (final end)
    MFT_FAIL = 100          // 에러 발생
}
