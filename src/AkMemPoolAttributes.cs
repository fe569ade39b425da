public enum AkMemPoolAttributes : int
{
	AkNoAlloc = 0,                  //< No allocation
	AkMalloc = 1,				    //< malloc() 
	/// <summary>
	/// Each mask equals its single flag, so ANDing with the mask isolates that bit.
	/// </summary>
	AkAllocMask = AkMalloc,     
	AkFixedSizeBlocksMode = 8,	    //< Fixed block size
	AkBlockMgmtMask = AkFixedSizeBlocksMode,
};
