namespace Ralvinex.NTCP.Nautilus
{
    ///<summary>
    ///Command for image manipulation
    ///</summary>
    ///<remarks>
    ///This command allows image buffer allocation and deletion.
    ///This method can be used to service buffer image handling not provided by acquisition channel.
    ///</remarks>
    public class ImagesBufferCommand	: AbstractNtcpCommand
    {
	public override int GetCommandCode()
	{
		return (int)NautilusCommands.IMAGES_BUFFER;
	}

	/// <summary>
	/// ADD is 0 and DELETE is 1 on the wire.
	/// </summary>
	public enum Operations {
		///<summary>Allocate an image buffer
		/// </summary>
		ADD,
 	        ///<summary>Delete an image buffer</summary> 
		DELETE
	}

	/// <summary>
	/// Only OPERATION and IMAGES_TAG are needed to name a buffer, and the size and color fields
	/// describe what is to be allocated.
	/// </summary>
	public enum Parameters {
	      OPERATION          = 0x00010000,
	      IMAGES_TAG         = 0x00010001,
	      IMAGES_NUMBER      = 0x00010002,
	      IMAGES_WIDTH       = 0x00010003,
	      IMAGES_HEIGHT      = 0x00010004,
	      IMAGES_COLOR_MODEL = 0x00010005
	}

        ///<summary> Operation to perfom on an image buffer.</summary>
	[NtcpRequest(Parameters.OPERATION)]
	public Operations Operation {get; set;}

	///<summary>Image buffers name</summary>
	[NtcpRequest(Parameters.IMAGES_TAG)]
	public string ImagesTag { get; set; }

	///<summary>Number of image to allocate</summary>
	[NtcpRequest(Parameters.IMAGES_NUMBER)]
	public int ImagesNumber { get; set; }

	///<summary> width dimension of image</summary>
	[NtcpRequest(Parameters.IMAGES_WIDTH)]
	public int ImagesWidth { get; set; }

	///<summary>height of the allocated image</summary>
	[NtcpRequest(Parameters.IMAGES_HEIGHT)]
	public int ImagesHeight { get; set; }

	///<summary>color model for allocate image</summary>
	[NtcpRequest(Parameters.IMAGES_COLOR_MODEL)]
	public int imagesColorModel { get; set; }

    }
}
