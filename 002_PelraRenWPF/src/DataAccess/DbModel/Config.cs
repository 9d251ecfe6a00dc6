/*
 * Row model for one key/value setting. Validate rejects an empty or whitespace key with an
 * AppException, while a null Value is allowed.
 */
using PelraRen.WPF.Commons;


namespace PelraRen.WPF.DataAccess.DbModel
{
    public class Config
    {
        public int Id { get; set; }
        public string Key { get; set; } = string.Empty;
        public string? Value { get; set; }

        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(Key))
                throw new AppException(ErrorCode.Config.KeyNull, "Config key is Null");
        }
    }
}
