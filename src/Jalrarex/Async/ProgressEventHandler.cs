namespace Jalrarex.Async
{
	public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
}
