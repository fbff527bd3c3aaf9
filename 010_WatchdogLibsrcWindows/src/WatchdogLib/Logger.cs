/*
 * Line-based text output with plain, error and warning levels, plus flush and close.
 */
namespace WatchdogLib
{
    public interface Logger
    {
        void write_line(string text = "");

        void error_write_line(string text);

        void warn_write_line(string text);

		void flush();

		void close();
	}
}
