namespace LorbeRel.Model
{
    /// <summary>
    /// E-mail sharing options: the sender, subject and template of the mail.
    /// </summary>
    public interface IEmailSharingOption
    {
        bool Enabled { get; set; }
        string SenderName { get; set; }
        string SenderEmail { get; set; }
        string Subject { get; set; }
        string EmailTemplateId { get; set; }
        bool SelectStandardEmail { get; set; }
    }
}
