/*
 * Event handler signatures for archive extraction, each pairing the sender with its own event-args
 * type: data, progress, missing or new volumes, new files, and password requests.
 */
namespace dradaria.agent.framework.unrar
{
	public delegate void DataAvailableHandler(object sender, DataAvailableEventArgs e);
	public delegate void ExtractionProgressHandler(object sender, ExtractionProgressEventArgs e);
	public delegate void MissingVolumeHandler(object sender, MissingVolumeEventArgs e);
	public delegate void NewFileHandler(object sender, NewFileEventArgs e);
	public delegate void NewVolumeHandler(object sender, NewVolumeEventArgs e);
	public delegate void PasswordRequiredHandler(object sender, PasswordRequiredEventArgs e);
}
