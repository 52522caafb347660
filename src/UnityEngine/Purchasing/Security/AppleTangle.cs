namespace UnityEngine.Purchasing.Security {
    public class AppleTangle
    {
        /// <summary>
        /// Decoded once, while the class's static fields are initialized; a malformed string would
        /// make that initialization throw, so the class's first use would fail.
        /// </summary>
        private static byte[] data = System.Convert.FromBase64String("km6cfdsGRhQyj6/lWVXtfSWDCOgQGxQ3m1Wb6hAcHBgYHR6fHBwdQd1+LmrqJxoxS/bHEjwTx6duBFKoqCew6RITHY8WrDwLM2nIIRDGfwtiXLWF5MzXe4E5dgzNvqb5BjfeAjNdu+paUGIVQy0CGx5IAD4ZBS0Lo+luhvPPeRLWZFIpxb8j5GXidtVtcXg9T3JyaT1eXC0DChAtKy0pLygvLCktLitHChAuKC0vLSQvLCkt1ARv6EATyGJChu84HqdIklBAEOw3m1Wb6hAcHBgYHS1/LBYtFBseSDE9fnhvaXR7dH58aXg9bXJxdH5kLQwbHkgZFw4XXG1tcXg9VHN+Myx0e3R+fGl0cnM9XGhpdXJvdGlkLD18c3k9fnhvaXR7dH58aXRycz1tGvFgJJ6WTj3OJdmsoodSF3biNuGqBqCOXzkPN9oSAKtQgUN+1VadCmQ9fG5uaHB4bj18fn54bWl8c354Zy2fHGstExseSAASHBziGRkeHxx6khWpPerWsTE9cm2rIhwtkape0hkbDh9ITiwOLQwbHkgZFw4XXG1tcXg9VHN+Myw7LTkbHkgZFg4AXG0LLQkbHkgZHg4QXG1tcXg9T3JyaSA7ej2XLnfqEJ/Sw/a+MuROd0Z5xCti3JpIxLqEpC9f5sXIbINjvE9EuhgUYQpdSwwDac6qlj4mWr7Ick94cXR8c354PXJzPWl1dG49fnhvb3x+aXR+eD1uaXxpeHB4c2luMy15KD4IVghEAK6J6uuBg9JNp9xFTRstEhseSAAOHBziGRgtHhwc4i0Af3F4PW5pfHN5fG95PWl4b3BuPXwrhFEwZarwkYbB7mqG72vPai1S3G1xeD1eeG9pdHt0fnxpdHJzPVxoaXVyb3RpZCwLLQkbHkgZHg4QXG0uK0ctfywWLRQbHkgZGw4fSE4sDrXBYz8o1zjIxBLLdsm/OT4M6ryxrC1F8UcZL5F1rpIAw3hu4npDeKGfHB0bFDebVZvqfnkYHC2c7y03GxKAIO42VDUH1ePTqKQTxEMBy9YgApiemAaEIFoq77SGXZMxyayND8UVNhscGBgaHxwLA3VpaW1uJzIyapYElMPkVnHoGrY/LR/1BSPlTRTOFUMtnxwMGx5IAD0ZnxwVLZ8cGS07LTkbHkgZFg4AXG1tcXg9XnhvaT1eXC2fHD8tEBsUN5tVm+oQHBwcamozfG1tcXgzfnJwMnxtbXF4fnxUxWuCLgl4vGqJ1DAfHhwdHL6fHDItnN4bFTYbHBgYGh8fLZyrB5yuaXR7dH58aXg9f2Q9fHNkPW18b2kbHkgAExkLGQk2zXRaiWsU4+l2kC2fGaYtnx6+vR4fHB8fHB8tEBsUWGMCUXZNi1yU2Wl/Fg2eXJoul5wCjMYDWk32GPBDZJkw9iu/SlFI8YiDZxG5WpZGyQsqLtbZElDTCXTMtr5sj1pOSNyyMlyu5eb+bdD7vlEYHR6fHBIdLZ8cFx+fHBwd+Yy0FDn/9syqbcISWPw61+xwZfD6qAoKnQk2zXRaiWsU4+l2kDNdu+paUGI9cns9aXV4PWl1eHM9fG1tcXR+fHN5PX5yc3l0aXRyc249cns9aG54TbeXyMf54c0UGiqtaGg8");
        private static int[] order = new int[] { 55,47,57,23,17,31,50,50,50,19,47,44,19,44,45,51,59,40,28,21,57,23,23,56,58,52,38,46,57,29,42,48,40,48,50,54,38,50,56,49,54,59,48,47,44,56,46,50,49,49,55,52,52,57,58,56,57,58,59,59,60 };
        private static int key = 29;

        public static readonly bool IsPopulated = true;

        public static byte[] Data() {
        	// Guard for an unpopulated class; because IsPopulated is initialized to true above,
        	// this branch is not taken.
        	if (IsPopulated == false)
        		return null;
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
