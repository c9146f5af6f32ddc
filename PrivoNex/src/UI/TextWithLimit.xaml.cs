/*
 * Appends log lines to a FlowDocument in paragraphs of at most BlockSize lines and removes the
 * oldest paragraphs once there are more than MaxBlocks, unless the no-max menu option is on.
 * AddLine does its work on the UI thread under _printLock. The context menu switches auto-scroll
 * and the limit on and off and clears the log.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PrivoNex.UI
{
    /// <summary>
    /// Interaction logic for TextWithLimit.xaml
    /// </summary>
    public partial class TextWithLimit : UserControl
    {
        private FlowDocument _flowDoc = new FlowDocument();
        private bool _noMax = false;

        private int _maxNumBlocks = 2;
        private ushort _blockSize = 250;
        private bool _AutoScroll = true;

        /// <summary>
        /// Count of lines in _current; it becomes 1 when a new paragraph starts and 0 on clear.
        /// </summary>
        private int _currentBlock = 0;
        private Paragraph _current = new Paragraph();

        private object _printLock = new object();

        public TextWithLimit()
        {
            InitializeComponent();

            _flowDoc.Blocks.Add(_current);

            rtb.Document = _flowDoc;
        }

        public int MaxBlocks
        {
            get { return _maxNumBlocks; }
            set
            {
                _maxNumBlocks = value;
            }
        }

        public ushort BlockSize
        {
            get { return _blockSize; }
            set
            {
                _blockSize = value;
            }
        }

        public bool AutoScroll
        {
            get { return _AutoScroll; }
            set
            {
                _AutoScroll = value;
            }
        }

        /// <summary>
        /// A non-null scrol also sets AutoScroll for all later calls.
        /// </summary>
        public void AddLine(string line, bool? scrol=null)
        {
            if (scrol != null)
                AutoScroll = (bool)scrol;

            // The lock is taken on the UI thread, as in the Clear handler, so a worker thread waits
            // for the UI thread without holding it.
            this.Dispatcher.Invoke(() =>
            {
                lock (_printLock)
                {
                    _currentBlock++;
                    // With BlockSize 250, the 251st line opens a new paragraph as its first line,
                    // and with MaxBlocks 2 only the two newest paragraphs are then kept.
                    if (_currentBlock > _blockSize)
                    {
                        _current = new Paragraph();
                        _flowDoc.Blocks.Add(_current);
                        _currentBlock = 1;

                        // A MaxBlocks of zero or less keeps every paragraph.
                        if (_maxNumBlocks > 0 && !_noMax)
                        {
                            while (_flowDoc.Blocks.Count() > _maxNumBlocks)
                                _flowDoc.Blocks.Remove(_flowDoc.Blocks.First());
                        }
                    }

                    // Every line except the last of a paragraph gets a newline, because the next
                    // paragraph already begins on a new line.
                    if (_currentBlock != _blockSize) line += "\n";

                    _current.Inlines.Add(new Run(line));

                    if (AutoScroll)
                        rtb.ScrollToEnd();
                }
            });
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            mnuNoMax.IsChecked = _noMax;
        }

        private void mnuAuto_Click(object sender, RoutedEventArgs e)
        {
            AutoScroll = !AutoScroll;
            mnuAuto.IsChecked = AutoScroll;
        }

        private void mnuNoMax_Click(object sender, RoutedEventArgs e)
        {
            _noMax=!_noMax;
            mnuNoMax.IsChecked = _noMax;
        }

        private void mnuClear_Click(object sender, RoutedEventArgs e)
        {
            // Replacing the whole document and resetting the counter under the same lock that
            // AddLine uses keeps an append from landing in the old document.
            lock (_printLock)
            {
                _flowDoc = new FlowDocument();
                _currentBlock = 0;
                _current = new Paragraph();
                _flowDoc.Blocks.Add(_current);
                rtb.Document = _flowDoc;
            }
        }
    }
}
